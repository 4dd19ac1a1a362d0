/*
 * Wraps data in a CMS enveloped message encrypted for every certificate given at construction, and
 * opens such messages with the same certificate set. The stream methods read the whole input into
 * memory and delegate to the byte-array methods, returning a new memory stream positioned at the
 * start.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Valtara.Bl 
{
	public sealed class Cipher 
	{
		readonly X509Certificate2[] _certificates;

		public Cipher(params X509Certificate2[] certificates)
		{
			// An empty array is refused like null, so every envelope has at least one recipient.
			if (certificates == null || certificates.Length == 0) {
				throw new ArgumentNullException ("certificates");
			}
			_certificates = certificates;
		}
		
		public Stream Encrypt(Stream inputData)
		{
			Byte[] dataBuffer;
			using (var source = new MemoryStream ()) {
				inputData.CopyTo (source);
				// GetBuffer returns the internal buffer, which may be longer than the data;
				// resizing to Length drops the unused tail.
				dataBuffer = source.GetBuffer ();
				Array.Resize (ref dataBuffer, (Int32)source.Length);
			}
			return new MemoryStream (Encrypt(dataBuffer));
		}
		
		public Stream Decrypt(Stream inputData)
		{
			Byte[] dataBuffer;
			using (var source = new MemoryStream ()) {
				inputData.CopyTo (source);
				dataBuffer = source.GetBuffer ();
				Array.Resize (ref dataBuffer, (Int32)source.Length);
			}
			return new MemoryStream (Decrypt (dataBuffer));
		}

		public Byte[] Encrypt(Byte[] plain)
		{
			var envelopedCms = new EnvelopedCms (new ContentInfo (plain));
			envelopedCms.Encrypt (new CmsRecipientCollection (SubjectIdentifierType.IssuerAndSerialNumber, new X509Certificate2Collection (_certificates)));
			return envelopedCms.Encode ();
		}
		
		public Byte[] Decrypt(Byte[] encrypted)
		{
			var envelopedCms = new EnvelopedCms ();
			envelopedCms.Decode (encrypted);
			envelopedCms.Decrypt (new X509Certificate2Collection (_certificates));
			return envelopedCms.ContentInfo.Content;
		}
	}
}
