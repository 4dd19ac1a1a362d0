/*
 * Reads certificates from one Windows certificate store and can keep only those with a private
 * key. Each call opens the store read-only, copies the matching certificates into a new collection
 * and closes the store.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Support
{
	public class Store
	{
		readonly StoreLocation _location;
		readonly StoreName _name;
		readonly Boolean _privateKeyRequired;

		public Store (StoreLocation location, StoreName name, Boolean privateKeyRequired)
		{
			_location = location;
			_name = name;
			_privateKeyRequired = privateKeyRequired;
		}

		public X509Certificate2 GetCertificate (String thumbprint)
		{
			// A null, empty or whitespace thumbprint returns null without opening the store.
			if (String.IsNullOrWhiteSpace (thumbprint)) {
				return null;
			}
			// With validOnly set to false, expired or untrusted certificates are still found.
			return GetCertificates ().Find (X509FindType.FindByThumbprint, thumbprint, false)
				.Cast<X509Certificate2> ().FirstOrDefault ();
		}

		internal X509Certificate2Collection GetCertificates ()
		{
			var store = new X509Store (_name, _location);
			store.Open (OpenFlags.ReadOnly);
			try {
				var certificates = new X509Certificate2Collection ();
				foreach (var certificate in store.Certificates) {
					if (!_privateKeyRequired || certificate.HasPrivateKey) {
						certificates.Add (certificate);
					}
				}
				return certificates;
			} finally {
				store.Close ();
			}
		}
	}
}
