/*
 * Holds the settings for one Packer run: certificate thumbprints, source folder, flags, and
 * extension and file lists. Certificates, SourcePath and DestinationPath are computed on every
 * read, so a thumbprint change takes effect at once and the source folder is checked each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Support;
using Valtara.Bl.Properties;

namespace Valtara.Bl 
{
	public class PackerParameters 
	{
		readonly String sourcePath;
		
		public PackerParameters(String userCertificateThumbPrint = null, String recipientCertificateThumbPrint = null,
							 String sourcePath = null, Boolean skipEncryption = false)
		{
			UserCertificateThumbPrint = userCertificateThumbPrint;
			RecipientCertificateThumbPrint = recipientCertificateThumbPrint;
			SkipEncryption = skipEncryption;
			this.sourcePath = sourcePath;
			// An empty additional thumbprint means no additional certificate, since
			// AdditionalCertificate returns null for it.
			AdditionalCertificateThumbPrint = "";
			AdditionalInfoFiles = new List<String>();
			IgnoreSignExt = new List<String>();
			IgnoreSignFiles = new List<String>();
			// Signature files default to the "sig" extension, matching the ".sig" names the Packer
			// writes.
			SignExt = new List<String>() { "sig" };
		}

		private static String GetDestinationPathBySourcePath (String sourcePath)
		{
			if (String.IsNullOrWhiteSpace (sourcePath)) {
				return null;
			}
			try {
				var sourceDirectory = new DirectoryInfo (sourcePath);
				// The name uses the folder name after its first underscore, and the file goes
				// inside the source folder; e.g. "in_42" gives "in_42/req_42.zip", and "docs" with
				// no underscore gives "req_docs.zip".
				var destFileName = String.Format ("req_{0}.zip", sourceDirectory.Name.Substring (sourceDirectory.Name.IndexOf ("_") + 1));
				return Path.Combine (sourcePath, destFileName);
			} catch (ArgumentException ex) {
				throw new ArgumentException (String.Format (Resources.PathContainsInvalidSymbols, sourcePath), ex);
			} catch (PathTooLongException ex) {
				throw new ArgumentException (String.Format ("Путь «{0}» слишком длинный.", sourcePath), ex);
			}
		}

		public Boolean SignFiles { get; set; }
		public Boolean OnlySignFiles { get; set; }
		public String UserCertificateThumbPrint { get; set; }
		public String AdditionalCertificateThumbPrint { get; set; }
		public String RecipientCertificateThumbPrint { get; set; }
		public Boolean SkipEncryption { get; set; }
		
		public X509Certificate2 UserCertificate {
			get {
				// Each read opens a Store and looks the thumbprint up again.
				return new Store (StoreLocation.CurrentUser, StoreName.My, true).GetCertificate (UserCertificateThumbPrint);
			}
		}
		
		public X509Certificate2 AdditionalCertificate
		{
			get
			{
				if (String.IsNullOrEmpty(AdditionalCertificateThumbPrint))
				{
					return null;
				}
				return new Store(StoreLocation.CurrentUser, StoreName.My, true).GetCertificate(AdditionalCertificateThumbPrint);
			}
		}

		public X509Certificate2 RecipientCertificate {
			get {
				// Recipient certificates come from the AddressBook store, user ones from My.
				return new Store (StoreLocation.CurrentUser, StoreName.AddressBook, false).GetCertificate (RecipientCertificateThumbPrint);
			}
		}
		
		public String SourcePath {
			get {
				return String.IsNullOrEmpty (sourcePath) || !Directory.Exists (sourcePath) 
					? String.Empty : Path.GetFullPath (sourcePath);
			}
		}
		
		public String DestinationPath {
			get {
				// Built from the raw constructor path rather than SourcePath, so it stays relative
				// when that path was.
				return GetDestinationPathBySourcePath (sourcePath);
			}
		}
		
		public List<String> AdditionalInfoFiles { get; set; }
		public List<String> IgnoreSignExt { get; set; }
		public List<String> IgnoreSignFiles { get; set; }
		public List<String> SignExt { get; set; }
	}
}
