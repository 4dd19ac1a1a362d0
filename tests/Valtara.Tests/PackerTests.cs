/*
 * Runs the packer end to end on folders under the test environment's temporary directory. Each
 * packing test builds a source folder, runs Packer synchronously through Run, then unwraps the
 * result with EnvelopedCms, Cipher and ReadZip to check entry names and signatures. The remaining
 * tests cover Signer, the file-name prefix rules and CreatingArchive directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Valtara.Bl;
using Xunit;

namespace Valtara.Tests
{
	public class PackerTests
	{
		/// <summary>
		/// xUnit builds a fresh instance for each test, so this runs before every test, but only
		/// the first call triggers the certificate installation.
		/// </summary>
		public PackerTests()
		{
			TestEnvironment.Prepare();
		}

		[Fact]
		public void PackSignsZipsAndEncryptsTheFolder()
		{
			// The "123" in the folder name reappears in the expected archive name req_123.zip.
			string source = NewSource("dir_123");
			// Two thumbprints are given, and the envelope is expected to be addressed to both
			// certificates.
			PackerParameters parameters = new PackerParameters(TestEnvironment.Certificate.Thumbprint, TestEnvironment.CertificateWithoutKey.Thumbprint, source);
			List<int> percents = new List<int>();
			Run(parameters, percents);

			Assert.Equal(Path.Combine(source, "req_123.zip"), parameters.DestinationPath);
			byte[] encrypted = File.ReadAllBytes(parameters.DestinationPath);
			// A plain zip starts with 'P' (from "PK"), so a different first byte shows the output
			// is the encrypted envelope and not a raw archive.
			Assert.NotEqual((byte)'P', encrypted[0]);
			X509Certificate2 certificate = parameters.UserCertificate;
			EnvelopedCms envelope = new EnvelopedCms();
			envelope.Decode(encrypted);
			// Recipients are identified by issuer and serial; ordering both sides by serial makes
			// the check independent of recipient order.
			Assert.Equal(new[] { certificate.SerialNumber, TestEnvironment.CertificateWithoutKey.SerialNumber }.OrderBy(serial => serial),
				envelope.RecipientInfos.Cast<RecipientInfo>().Select(info => ((X509IssuerSerial)info.RecipientIdentifier.Value).SerialNumber).OrderBy(serial => serial));
			Dictionary<string, byte[]> entries = ReadZip(new Cipher(certificate).Decrypt(encrypted));
			// Every file gets a .sig beside it, and the docs_zip subfolder is packed as a nested
			// docs.zip that is signed like any other file.
			Assert.Equal(new[] { "a.txt", "a.txt.sig", "docs.zip", "docs.zip.sig" }, entries.Keys.OrderBy(name => name));
			Signer signer = new Signer(certificate);
			Assert.True(signer.Verify(entries["a.txt"], entries["a.txt.sig"]));
			Assert.True(signer.Verify(entries["docs.zip"], entries["docs.zip.sig"]));
			Assert.Equal(new[] { "c.txt", "c.txt.sig" }, ReadZip(entries["docs.zip"]).Keys.OrderBy(name => name));
			// The folder is expected to be gone from the source after packing.
			Assert.False(Directory.Exists(Path.Combine(source, "docs_zip")));
			Assert.Contains(99, percents);
		}

		[Fact]
		public void PackWithoutEncryptionZipsTheFilesAsTheyAre()
		{
			string source = NewSource("dir_5");
			// With the fourth argument true, both thumbprints may be null; the output is a plain
			// zip that keeps folder paths and holds no signatures.
			PackerParameters parameters = new PackerParameters(null, null, source, true);
			Run(parameters, new List<int>());

			Dictionary<string, byte[]> entries = ReadZip(File.ReadAllBytes(parameters.DestinationPath));
			Assert.Equal(new[] { "a.txt", "docs_zip/c.txt" }, entries.Keys.OrderBy(name => name));
		}

		[Fact]
		public void OnlySignSkipsIgnoredAndSignedFiles()
		{
			string source = TestEnvironment.NewFolder("dir_6");
			foreach (string name in new[] { "a.txt", "b.log", "skip.txt", "c.txt", "c.txt.sig", "d.sig" })
			{
				File.WriteAllText(Path.Combine(source, name), name);
			}
			// "SKIP.txt" differs from skip.txt only in case, and "log" is given without a dot; the
			// expected listing shows both files are still skipped.
			PackerParameters parameters = new PackerParameters(TestEnvironment.Certificate.Thumbprint, null, source)
			{
				OnlySignFiles = true,
				IgnoreSignExt = { "log" },
				IgnoreSignFiles = { "SKIP.txt" }
			};
			// A caller that answers no certificate request.
			Packer packer = new Packer(parameters, null);
			// With no callback, EndInvoke blocks until the run ends, which makes the test
			// synchronous.
			packer.EndInvoke(packer.BeginProcess(null, null));

			// a.txt gains a signature; b.log, skip.txt and d.sig get none, and c.txt keeps its
			// single existing .sig.
			Assert.Equal(new[] { "a.txt", "a.txt.sig", "b.log", "c.txt", "c.txt.sig", "d.sig", "skip.txt" },
				Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
			// Each file's text equals its own name, so this shows the existing signature was not
			// overwritten.
			Assert.Equal("c.txt.sig", File.ReadAllText(Path.Combine(source, "c.txt.sig")));
		}

		[Fact]
		public void PackWithoutUserCertificateFails()
		{
			// No thumbprints and no fourth argument: encryption is required, Run answers the
			// certificate request with null, and the run fails.
			PackerParameters parameters = new PackerParameters(null, null, NewSource("dir_7"));
			Assert.Throws<InvalidOperationException>(() => Run(parameters, new List<int>()));
		}

		[Fact]
		public void SignFileWritesAVerifiableSignature()
		{
			string file = Path.Combine(TestEnvironment.NewFolder("sign"), "a.txt");
			File.WriteAllText(file, "a");
			Signer signer = new Signer(TestEnvironment.Certificate);
			Packer.SignFile(file, signer);

			byte[] signature = File.ReadAllBytes(file + ".sig");
			Assert.True(signer.Verify(File.ReadAllBytes(file), signature));
			Assert.False(signer.Verify(new byte[] { 1 }, signature));
			// Null data throws ArgumentNullException, while empty data or an empty signature
			// throws ArgumentException.
			Assert.Throws<ArgumentNullException>(() => signer.Verify(null, signature));
			Assert.Throws<ArgumentException>(() => signer.Verify(new byte[0], signature));
			Assert.Throws<ArgumentException>(() => signer.Verify(new byte[] { 1 }, new byte[0]));
			// The signer's certificate without its private key verifies; another certificate does not.
			Assert.True(new Signer(new X509Certificate2(TestEnvironment.Certificate.RawData)).Verify(File.ReadAllBytes(file), signature));
			Assert.False(new Signer(TestEnvironment.CertificateWithoutKey).Verify(File.ReadAllBytes(file), signature));
		}

		[Fact]
		public void FileNamePrefixesAreChanged()
		{
			// Rules are comma-separated old=new pairs; an empty replacement strips the prefix, a
			// name with no matching prefix or an empty rule list stays unchanged, and an empty
			// name throws.
			Assert.Equal("new_a.txt", "old_a.txt".ChangeFileNamePrefixes("old_=new_,x="));
			Assert.Equal("1.txt", "x1.txt".ChangeFileNamePrefixes("old_=new_,x="));
			Assert.Equal("a.txt", "a.txt".ChangeFileNamePrefixes("old_=new_"));
			Assert.Equal("old_a.txt", "old_a.txt".ChangeFileNamePrefixes(""));
			Assert.Throws<ArgumentNullException>(() => "".ChangeFileNamePrefixes("old_=new_"));

			// A packed file is archived under the changed name that its signature bears.
			SettingsBase config = (SettingsBase)typeof(Packer).Assembly.GetType("Valtara.Bl.Properties.Config").GetProperty("Default").GetValue(null);
			// Config is internal and has getters only, so the test reaches Default through
			// reflection and writes the setting through its indexer.
			config["SourceFilePrefixes"] = "old_=new_";
			try
			{
				string source = TestEnvironment.NewFolder("dir_8");
				File.WriteAllText(Path.Combine(source, "old_a.txt"), "a");
				PackerParameters parameters = new PackerParameters(TestEnvironment.Certificate.Thumbprint, null, source);
				Run(parameters, new List<int>());
				Dictionary<string, byte[]> entries = ReadZip(new Cipher(parameters.UserCertificate).Decrypt(File.ReadAllBytes(parameters.DestinationPath)));
				Assert.Equal(new[] { "new_a.txt", "new_a.txt.sig" }, entries.Keys.OrderBy(name => name));
			}
			finally
			{
				// Restores the default empty value so that later tests, which share this settings
				// instance, pack without renaming.
				config["SourceFilePrefixes"] = "";
			}
		}

		[Fact]
		public void ArchiveTakesOnlyRelativePathsUntilFinished()
		{
			Stream finished;
			using (CreatingArchive archive = new CreatingArchive())
			{
				archive.AddFile("a.txt", new byte[] { 1 });
				// An absolute path is rejected; only relative entry names are accepted.
				Assert.Throws<ArgumentException>(() => archive.AddFile(Path.GetFullPath("b.txt"), new byte[] { 1 }));
				finished = archive.Finish();
				Assert.Throws<InvalidOperationException>(() => archive.AddFile("c.txt", new byte[] { 1 }));
			}
			// The finished archive stays readable once the archive is disposed.
			MemoryStream zip = new MemoryStream();
			// CopyTo reads from the current position, so the test expects Finish to return the
			// stream positioned at its start.
			finished.CopyTo(zip);
			Assert.Equal(new[] { "a.txt" }, ReadZip(zip.ToArray()).Keys);
		}

		/// <summary>
		/// Layout shared by the packing tests: a.txt at the top and c.txt inside the docs_zip
		/// subfolder.
		/// </summary>
		static string NewSource(string name)
		{
			string source = TestEnvironment.NewFolder(name);
			File.WriteAllText(Path.Combine(source, "a.txt"), "a");
			Directory.CreateDirectory(Path.Combine(source, "docs_zip"));
			File.WriteAllText(Path.Combine(source, "docs_zip", "c.txt"), "c");
			return source;
		}

		/// <summary>
		/// Runs the packer as ProgressPage does; the certificate request is answered like a user who picks nothing.
		/// </summary>
		static void Run(PackerParameters parameters, List<int> percents)
		{
			// The second argument is the logger, which ProgressPage takes from App.
			Packer packer = new Packer(parameters, null);
			// As in ProgressPage, null means the user picked nothing, which ends the packer's
			// repeated request.
			packer.UserCertificateRequired += (sender, e) => e.CertificateThumbprint = null;
			packer.OnPercentChanged += (percent, message) => percents.Add(percent);
			packer.EndInvoke(packer.BeginProcess(null, null));
		}

		/// <summary>
		/// Keys are entry names as stored, including folder paths, and Dictionary.Add throws if a
		/// name repeats.
		/// </summary>
		static Dictionary<string, byte[]> ReadZip(byte[] zip)
		{
			Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
			using (ZipInputStream input = new ZipInputStream(new MemoryStream(zip)))
			{
				for (ZipEntry entry = input.GetNextEntry(); entry != null; entry = input.GetNextEntry())
				{
					MemoryStream data = new MemoryStream();
					input.CopyTo(data);
					entries.Add(entry.Name, data.ToArray());
				}
			}
			return entries;
		}
	}
}
