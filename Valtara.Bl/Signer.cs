/*
 * Creates and checks detached CMS signatures with one certificate: Sign returns an encoded
 * signature without the content, and Verify rebuilds the content from the data to check a
 * signature against it.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Valtara.Bl.Properties;

namespace Valtara.Bl
{
	public sealed class Signer 
	{
		readonly CmsSigner _signer;
		
		public Signer(X509Certificate2 userCertificate) 
		{
			_signer = new CmsSigner(userCertificate);			
		}
		
		public Byte[] Sign(Byte[] inputData)
		{
			var cmsDocument = new SignedCms(new ContentInfo(inputData), detached: true);
			cmsDocument.ComputeSignature(_signer);
			return cmsDocument.Encode();
		}
		
		public Boolean Verify(Byte[] inputData, Byte[] sign)
		{
			if (inputData == null) {
				throw new ArgumentNullException ("inputData");
			}
			if (inputData.Length == 0) {
				throw new ArgumentException(Resources.NoDataToVerify);
			}
			if (sign == null || sign.Length == 0) {
				throw new ArgumentException(Resources.SignatureIsNotDefined);
			}
			var cms = new SignedCms(new ContentInfo(inputData), detached: true);
			try {
				cms.Decode(sign);
				cms.CheckSignature(verifySignatureOnly: true);
				// A valid signature by another certificate counts as failure; only the first
				// signer's thumbprint is compared, and any decoding or checking error also returns
				// false.
				if (cms.SignerInfos[0].Certificate.Thumbprint != _signer.Certificate.Thumbprint) {
					return false;
				}
			}
			catch(Exception) {
				return false;
			}
			return true;
		}
	}
}
