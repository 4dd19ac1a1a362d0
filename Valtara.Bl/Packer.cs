/*
 * Drives a source directory through signing, archiving, encryption and saving on a background
 * delegate, reporting progress through an event. Process either signs files in place, or signs
 * every eligible file, turns each top-level *_zip folder into a signed .zip, zips the whole source
 * folder in memory, encrypts it for the user and optional recipient, and writes it to the
 * destination path. Certificates come from the parameters or, failing that, from handlers of the
 * certificate events, which supply thumbprints until one resolves. Progress and certificate
 * callbacks run under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.Zip;
using Valtara.Bl.Properties;
using Support;
using Support.API;

namespace Valtara.Bl
{
	/// <summary>
	/// A handler fills CertificateThumbprint; leaving it null stops the requesting loop.
	/// </summary>
	public sealed class CertificateRequiredEventArguments : EventArgs
	{
		public String CertificateThumbprint { get; set; }
	}

	public static class FileNameHelpers
	{
		/// <summary>
		/// Parses a list like "a_=b_,tmp_" into prefix pairs; an item without '=' maps its prefix
		/// to the empty string, and items with more than one '=' are dropped. Example: "a_=b_"
		/// turns "a_file.txt" into "b_file.txt". A prefix listed twice makes ToDictionary throw.
		/// </summary>
		public static String ChangeFileNamePrefixes (this String fileName, String codedPrefixes)
		{
			if (String.IsNullOrWhiteSpace (fileName)) {
				throw new ArgumentNullException ("fileName");
			}
			if (String.IsNullOrWhiteSpace (codedPrefixes)) {
				return fileName;
			}
			var prefixesDictionary = 
				codedPrefixes.Split (',')
				.Where (curr => !String.IsNullOrWhiteSpace (curr))
				.Select (curr => curr.Split ('='))
				.Where (curr => curr.Length == 1 || curr.Length == 2)
				.ToDictionary (curr => curr[0], curr => curr.Length == 1 ? String.Empty : curr[1]);
			return fileName.ChangeFileNamePrefixes (prefixesDictionary);
		}

		public static String ChangeFileNamePrefixes (this String fileName, Dictionary<String, String> prefixes)
		{
			if (String.IsNullOrWhiteSpace (fileName)) {
				throw new ArgumentNullException ("fileName");
			}
			if (prefixes == null) {
				return fileName;
			}
			// Only the first matching prefix met while enumerating is replaced; the rest of the
			// name is kept as is.
			foreach (var currentPrefix in prefixes) {
				if (fileName.StartsWith (currentPrefix.Key)) {
					return currentPrefix.Value + fileName.Substring (currentPrefix.Key.Length);
				}
			}
			return fileName;
		}
	}

	public sealed class Packer
	{
		readonly ILogger _logger;
		readonly PackerParameters _parameters;
		/// <summary>
		/// Guards the start of processing and serialises progress and certificate callbacks.
		/// </summary>
		readonly Object _syncObject = new Object();
		/// <summary>
		/// Set once in BeginProcess and never cleared, so a Packer runs its process at most once.
		/// </summary>
		Action _process;

		public Packer(PackerParameters parameters, ILogger logger)  
		{
			if (parameters == null) {
				throw new ArgumentNullException ("parameters");
			}
			// A null logger is replaced so later Trace calls need no null checks.
			_logger = logger ?? new DummyLogger ();
			_parameters = parameters;
			_logger.Trace("Packer created: {0}", parameters.ToString());
		}

		public event Action<Int32, String> OnPercentChanged;
		public event EventHandler<CertificateRequiredEventArguments> RecipientCertificateRequired;
		public event EventHandler<CertificateRequiredEventArguments> UserCertificateRequired;

		public IAsyncResult BeginProcess (AsyncCallback callBack, Object obj)
		{
			lock (_syncObject) {
				if (_process != null) {
					throw new InvalidOperationException ("Операция уже запущена.");
				}
				_process = Process;
				// BeginInvoke runs Process on a thread-pool thread; pass the returned result to
				// EndInvoke to observe exceptions thrown there.
				return _process.BeginInvoke (callBack, obj);
			}
		}

		public void EndInvoke (IAsyncResult data)
		{
			// Requires BeginProcess to have run first, since _process is null until then.
			_process.EndInvoke (data);
		}

		private void Process()
		{
			//подписывание всех файлов в каталоге
			if (_parameters.OnlySignFiles) {
				UpdateState ("Подписывание файлов", 0.0);
				OnlySignFiles();
				UpdateState (Resources.Ending, .99);
				return;
			}
			//архивация всех файлов в каталоге
			var archive = CreateFullArchive ();
			// Progress values are fractions; the configured parts are summed so each stage starts
			// where the previous one ends.
			UpdateState (String.Format (Resources.ArchiveSaving, _parameters.DestinationPath), Config.Default.ProcessSigningPart);
			//завершение архива
			using (var archiveStream = archive.Finish ()) {			
				//шифрование архива, который располагается в памяти
				UpdateState (String.Format (Resources.Encryptiong, _parameters.DestinationPath), Config.Default.ProcessSigningPart 
				                                  + Config.Default.ProcessArchiveSavingPart);
				// An InvalidOperationException here, such as no user certificate being chosen,
				// ends the run without writing a pack, yet the final progress is still reported.
				try {
					using (var encryptedPack = EncryptArchive (archiveStream)) {				
						//сохранение зашифрованного архива в указанное место
						UpdateState (String.Format (Resources.Saving, _parameters.DestinationPath), Config.Default.ProcessSigningPart 
						                                  + Config.Default.ProcessArchiveSavingPart 
						                                  + Config.Default.ProcessSavingArchivePart);
						SavePack (encryptedPack);
					}
				} catch (InvalidOperationException) { }
			}
			UpdateState (Resources.Ending, .99);
		}

		private void SavePack(Stream stream)
		{
			_logger.Trace("Saving pack {0}: size={1}", _parameters.DestinationPath, stream.Length);
			// Null comes back for a root or a null destination, which ends the run with an
			// exception.
			var packDirectory = Path.GetDirectoryName(_parameters.DestinationPath);
			if (packDirectory == null) {
				throw new ArgumentNullException (String.Format (Resources.CantEvaluteDestDirectory, _parameters.DestinationPath));
			}
			if (!Directory.Exists (packDirectory)) {
				Directory.CreateDirectory (packDirectory);
			}
			using (var destFile = File.Create (_parameters.DestinationPath)) {
				stream.CopyTo (destFile);
			}
			_logger.Trace("Pack is saved.");
		}

		private Stream EncryptArchive(Stream archive)
		{
			// With encryption skipped, the plain archive stream is returned unchanged and saved as
			// is.
			if (_parameters.SkipEncryption) {
				_logger.Trace("Encryption is skiped.");
				return archive;
			}
			var userCertificate = GetUserCertificate ();
			if (userCertificate == null) {
				throw new InvalidOperationException (Resources.UserCertificateIsNotDefined);
			}
			//Шифрование для пользователя и, если он задан, для получателя
			var recipientCertificate = GetRecipientCertificate ();
			// The user certificate is always a recipient; the recipient certificate joins it only
			// when one resolves.
			var cipher = recipientCertificate == null ? new Cipher (userCertificate) : new Cipher (userCertificate, recipientCertificate);
			return cipher.Encrypt (archive);
		}

		private Boolean IsIgnoreSignFile(String filePath)
		{
			if (_parameters.IgnoreSignFiles.Count == 0) {
				return false;
			}
			// Only the file name, without its directory, is compared with the ignore list,
			// ignoring case.
			var currentFileName = Path.GetFileName (filePath);
			foreach (var prohibitedFile in _parameters.IgnoreSignFiles) {
				if (String.Equals (prohibitedFile, currentFileName, StringComparison.CurrentCultureIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A file with no extension is always signed; signature extensions (SignExt, default "sig")
		/// are skipped unless SignFiles is set, and IgnoreSignExt entries are always skipped.
		/// Example: with defaults, "a.sig" gives false and "a.txt" true.
		/// </summary>
		private Boolean NeedSignFileExt(String filePath)
		{
			var extension = Path.GetExtension (filePath);
			if (String.IsNullOrEmpty (extension)) {
				return true;
			}
			// GetExtension keeps the leading dot, which is dropped so the lists can hold bare
			// extensions like "sig".
			if (extension[0] == '.') {
				extension = extension.Remove (0, 1);
			}
			//файлы подписей не подписываются
			if (!_parameters.SignFiles) {
				foreach (var itemExt in _parameters.SignExt) {
					if (String.Equals (extension, itemExt, StringComparison.CurrentCultureIgnoreCase)) {
						return false;
					}
				}
			}
			foreach (var prohibitedExt in _parameters.IgnoreSignExt) {
				if (String.Equals (extension, prohibitedExt, StringComparison.CurrentCultureIgnoreCase)) {
					return false;
				}
			}
			return true;
		}

		private Boolean NeedSignFile(String filePath)
		{
			// A file is signed only if its extension allows it, its name is not ignored and no
			// signature file for it exists yet, so a rerun does not sign it again.
			return NeedSignFileExt (filePath) && !IsIgnoreSignFile (filePath) && !PresentSignFor (filePath);
		}

		private void OnlySignFiles()
		{
			// Signs eligible files in place under the source folder without building an archive or
			// zipping *_zip folders.
			var userCertificate = GetUserCertificate ();
			if (userCertificate == null) {
				throw new InvalidOperationException (Resources.UserCertificateIsNotDefined);
			}
			var signer = new Signer (userCertificate);
			var additionalCertificate = GetAdditionalCertificate();
			var additionalSigner = new Signer(additionalCertificate);

			var files = Directory.GetFiles (_parameters.SourcePath, "*.*", SearchOption.AllDirectories);
			var totalProgressItemsCount = files.Length + Directory.GetDirectories (_parameters.SourcePath, "*_zip").Length * 2;
			var currentProgressItem = 0;
			foreach (var file in files) {
				if (!NeedSignFile (file)) {
					continue;
				}
				var userMessage = String.Format (Resources.SigningFile, file);
				UpdateState (userMessage, Config.Default.ProcessSigningPart * (currentProgressItem++) / totalProgressItemsCount);

				//файлы из каталогов *_zip подписываются дополнительной подписью, если она задана
				if (additionalCertificate != null) {
					// A folder suffix followed by a separator sends every file beneath a *_zip
					// folder to the additional signer.
					if (file.Contains (@"_zip\") || file.Contains (@"_zip/")) {
						CreateSignForFile (file, additionalSigner);
						continue;
					}
				}

				CreateSignForFile (file, signer);
			}
		}

		private Boolean PresentSignFor(String filePath)
		{
			foreach (var signExt in _parameters.SignExt) {
				// Looks for a sibling named after the full file name plus each signature
				// extension, e.g. "doc.txt.sig" for "doc.txt".
				if (File.Exists (filePath + "." + signExt)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Zips the source folder as it stands, with no signing and no *_zip handling.
		/// </summary>
		private CreatingArchive CreateNonSignFullArchive()
		{
			var archive = new CreatingArchive ();
			AddFolderToZip (archive, _parameters.SourcePath);
			return archive;
		}

		private CreatingArchive CreateFullArchive()
		{
			if (_parameters.SkipEncryption) {
				return CreateNonSignFullArchive ();
			}
			var userCertificate = GetUserCertificate ();
			if (userCertificate == null) {
				throw new InvalidOperationException (Resources.UserCertificateIsNotDefined);
			}
			var signer = new Signer (userCertificate);
			var additionalCertificate = GetAdditionalCertificate();
			var additionalSigner = new Signer(additionalCertificate);

			var files = Directory.GetFiles (_parameters.SourcePath, "*.*", SearchOption.AllDirectories);
			// Two steps are reserved per *_zip folder, zipping and signing, on the same scale as
			// the files; e.g. 10 files and 2 folders give 14 steps, and the fifth signed file
			// reports ProcessSigningPart * 4 / 14.
			var totalProgressItemsCount = files.Length + Directory.GetDirectories (_parameters.SourcePath, "*_zip").Length * 2;
			var currentProgressItem = 0;
			foreach (var file in files) {
				if (!NeedSignFile (file)) {
					continue;
				}

				var userMessage = String.Format (Resources.SigningFile, file);
				UpdateState (userMessage, Config.Default.ProcessSigningPart * (currentProgressItem++) / totalProgressItemsCount);

				//файлы из каталогов *_zip подписываются дополнительной подписью, если она задана
				if (additionalCertificate != null)
				{
					if (file.Contains(@"_zip\") || file.Contains(@"_zip/"))
					{
						CreateSignForFile(file, additionalSigner);
						continue;
					}
				}

				CreateSignForFile (file, signer);
			}

			// Each top-level *_zip folder becomes a sibling .zip signed with the user signer, and
			// the folder is deleted. This loop must follow the signing loop, so signatures already
			// written inside the folder get packed into the .zip.
			foreach (var zipDirectory in Directory.GetDirectories(_parameters.SourcePath, "*_zip")) {
				var userMessage = String.Format (Resources.ArchiveCreating, zipDirectory);
				UpdateState (userMessage, Config.Default.ProcessSigningPart * (currentProgressItem++) / totalProgressItemsCount);

				var zipFileName = ZipFolder (zipDirectory);
				userMessage = String.Format (Resources.SigningFile, zipFileName);
				UpdateState (userMessage, Config.Default.ProcessSigningPart * (currentProgressItem++) / totalProgressItemsCount);
				
				CreateSignForFile (zipFileName, signer);
				Directory.Delete (zipDirectory, true);
			}

			// Built from disk after all signatures and zipped folders exist, so the archive
			// carries them.
			var resultArchive = new CreatingArchive();
			AddFolderToZip(resultArchive, _parameters.SourcePath);

			return resultArchive;
		}

		/// <summary>
		/// Reads the whole file, signs it, and writes a detached signature next to it, named after
		/// the prefix-changed file name plus ".sig"; returns that path. Example: with prefixes
		/// "a_=b_", "dir/a_x.txt" gets "dir/b_x.txt.sig".
		/// </summary>
		private String CreateSignForFile(String filePath, Signer signer)
		{
			_logger.Trace("Adding file {0} to archive.", filePath);
			using (var fileStream = File.OpenRead (filePath)) {
				_logger.Trace("File size: {0}.", fileStream.Length);

				
				var processedFilePath = Path.GetDirectoryName (filePath);
				var processedFileName = FileNameHelpers.ChangeFileNamePrefixes (Path.GetFileName (filePath), Config.Default.SourceFilePrefixes);
				var filePathToArchive = Path.Combine (processedFilePath, processedFileName);

				_logger.Trace ("File path in archive: {0}.", filePathToArchive);
				fileStream.Seek (0, SeekOrigin.Begin);
				var fileBuffer = new Byte[fileStream.Length];
				fileStream.Read (fileBuffer, 0, fileBuffer.Length);

				try {
					_logger.Trace("Signing file.");
					var resultSign = signer.Sign (fileBuffer);
					var signFilePath = filePathToArchive + ".sig";
					_logger.Trace("Generase sig file > " + signFilePath);
					File.WriteAllBytes (signFilePath, resultSign);
					return signFilePath;
				} catch (InvalidDataException ex) {
					_logger.TraceException("Signing exception {0}", ex);
					throw new InvalidDataException (String.Format (Resources.NullLenghtFileCantBeSigned, filePath), ex);
				}
			}
		}

		/// <summary>
		/// Static counterpart of CreateSignForFile that needs no Packer instance and neither logs
		/// nor returns the signature path.
		/// </summary>
		public static void SignFile (String filePath, Signer signer)
		{
			using (var fileStream = File.OpenRead (filePath)) {

				var processedFilePath = Path.GetDirectoryName (filePath);
				var processedFileName = FileNameHelpers.ChangeFileNamePrefixes (Path.GetFileName (filePath), Config.Default.SourceFilePrefixes);
				var filePathToArchive = Path.Combine (processedFilePath, processedFileName);

				fileStream.Seek (0, SeekOrigin.Begin);
				var fileBuffer = new Byte[fileStream.Length];
				fileStream.Read (fileBuffer, 0, fileBuffer.Length);
				try {
					var resultSign = signer.Sign (fileBuffer);					
					File.WriteAllBytes (filePathToArchive + ".sig", resultSign);
				} catch (InvalidDataException ex) {
					throw new InvalidDataException (String.Format (Resources.NullLenghtFileCantBeSigned, filePath), ex);
				}
			}
		}

		private String ZipFolder(String folderPath)
		{
			//Паковка папки
			var zipDirectory = new CreatingArchive ();
			AddFolderToZip (zipDirectory, folderPath);
			var zippedData = zipDirectory.Finish ();
			// The folder path up to its last "_zip" plus ".zip" names the output, e.g.
			// "data/docs_zip" becomes "data/docs.zip".
			var zippedFileName = folderPath.Remove (folderPath.LastIndexOf ("_zip")) + ".zip";
			using (var fileStream = File.Create (zippedFileName)) {
				zippedData.CopyTo (fileStream);
			}
			zippedData.Dispose ();
			return zippedFileName;
		}

		private void AddFolderToZip(CreatingArchive archive, String folderPath)
		{
			// Entry names are the prefix-changed paths relative to folderPath with a leading
			// separator removed; e.g. folder "/s" and file "/s/sub/a_x" with prefixes "a_=b_" give
			// "sub/b_x".
			foreach (var file in Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories)) {
				_logger.Trace("Adding file {0} to archive.", file);
				using (var fileStream = File.OpenRead(file)) {
					_logger.Trace("File size: {0}.", fileStream.Length);

					var processedFileName = FileNameHelpers.ChangeFileNamePrefixes (Path.GetFileName (file), Config.Default.SourceFilePrefixes);
					var processedFile = Path.Combine (Path.GetDirectoryName (file), processedFileName);
					_logger.Trace ("File path in archive: {0}.", processedFile);

					var filePathToArchive = processedFile.Remove (processedFile.IndexOf(folderPath), folderPath.Length);
					if (filePathToArchive.IndexOf("\\") == 0 || filePathToArchive.IndexOf("/") == 0) {
						filePathToArchive = filePathToArchive.Remove (0, 1);
					}
					archive.AddFile (filePathToArchive, fileStream);
				}
			}
		}

		private void AddFileAndSignToArchive(CreatingArchive creatingArchive, String filePath, String sigFile)
		{
			_logger.Trace("Adding file {0} to archive.", filePath);
			using (var fileStream = File.OpenRead (filePath)) {
				_logger.Trace("File size: {0}.", fileStream.Length);

				
				var processedFilePath = Path.GetDirectoryName (filePath);
				var processedFileName = FileNameHelpers.ChangeFileNamePrefixes (Path.GetFileName (filePath), Config.Default.SourceFilePrefixes);
				// Replace strips every occurrence of the source path, and TrimStart removes the
				// leading separators left behind.
				var filePathToArchive = Path.Combine (processedFilePath, processedFileName).Replace (_parameters.SourcePath, String.Empty).TrimStart (Path.DirectorySeparatorChar);
				_logger.Trace ("File path in archive: {0}.", filePathToArchive);
				creatingArchive.AddFile (filePathToArchive, fileStream);

				using (var sigFileStream = File.OpenRead(sigFile))
				{
					var sigFilePathToArchive = filePathToArchive + ".sig";
					_logger.Trace("Adding signature file to archive {0}: Size={1}.", sigFilePathToArchive, sigFileStream.Length);
					creatingArchive.AddFile(sigFilePathToArchive, sigFileStream);
					_logger.Trace("File {0} added to archive.", sigFilePathToArchive);
				}
			}
		}

		private void UpdateState(String message, Double percent)
		{
			_logger.Trace("Message to user: " + message);
			// The handler is copied to a local first, so an unsubscribe between the check and the
			// call cannot lead to calling null. A fraction of 0.25 is reported as 25.
			Action<Int32, String> action = OnPercentChanged;
			lock (_syncObject) {
				if (action != null) {
					action ((int)(percent * 100), message);
				}
			}
		}

		/// <summary>
		/// Raises the given event with fresh arguments and returns the thumbprint the handler set,
		/// or null when there is no handler or it set none.
		/// </summary>
		private String RequestCertificate(EventHandler<CertificateRequiredEventArguments> requestAction)
		{
			_logger.Trace("Reqesting certificate.");
			lock (_syncObject) {
				var arguments = new CertificateRequiredEventArguments ();
				if (requestAction != null) {
					requestAction (this, arguments);
				}
				_logger.Trace("Certificate thumbprint: {0}.", arguments.CertificateThumbprint ?? "No");
				return arguments.CertificateThumbprint;
			}
		}

		private X509Certificate2 GetUserCertificate()
		{
			if (_parameters.UserCertificate != null) {
				_logger.Trace ("User certificate is defined in parameters.");
				return _parameters.UserCertificate;
			}
			_logger.Trace ("Requesting user certificate.");
			// Asks until the thumbprint resolves to a certificate or the handler answers null. The
			// answer is stored in the parameters, so a later call finds the certificate without
			// asking again.
			do {
				_parameters.UserCertificateThumbPrint = RequestCertificate(UserCertificateRequired);
			} while (_parameters.UserCertificateThumbPrint != null && _parameters.UserCertificate == null);
			_logger.Trace ("User certificate is requested.");
			return _parameters.UserCertificate;
		}

		private X509Certificate2 GetAdditionalCertificate()
		{
			if (_parameters.AdditionalCertificate != null)
			{
				_logger.Trace("Additional certificate is defined in parameters.");
				return _parameters.AdditionalCertificate;
			}
			_logger.Trace("Requesting additional certificate.");
			do
			{
				// Same request loop as for the user certificate, keeping the answer as the
				// additional thumbprint.
				_parameters.AdditionalCertificateThumbPrint = RequestCertificate(UserCertificateRequired);
			} while (_parameters.AdditionalCertificateThumbPrint != null && _parameters.AdditionalCertificate == null);
			_logger.Trace("User certificate is requested.");
			return _parameters.AdditionalCertificate;
		}

		private X509Certificate2 GetRecipientCertificate()
		{
			if (_parameters.RecipientCertificate != null) {
				_logger.Trace ("Recipient certificate is defined in parameters.");
				return _parameters.RecipientCertificate;
			}
			_logger.Trace ("Requesting recipient certificate.");
			// EncryptArchive adds this certificate as a second recipient only when it is not null.
			do {
				_parameters.RecipientCertificateThumbPrint = RequestCertificate(RecipientCertificateRequired);
			} while (_parameters.RecipientCertificateThumbPrint != null && _parameters.RecipientCertificate == null);
			_logger.Trace ("Recipient certificate is requested.");
			return _parameters.RecipientCertificate;
		}
	}
}
