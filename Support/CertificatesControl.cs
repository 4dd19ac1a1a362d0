/*
 * Keeps and checks the user's chosen certificate, drawn from the current user's personal store and
 * limited to certificates with a private key. It is a lazily created single instance whose
 * constructor runs AppSettings.Init, so the saved user thumbprint is loaded once. The recipient
 * thumbprint is always read from the settings, while the additional thumbprint and ValidatingOids
 * live only in memory. Choosing a certificate opens a selection dialog and can write the
 * thumbprint back through AppSettings.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Support
{
	/// <summary>
	/// Сертификаты пользователя в хранилище CurrentUser\My; выбранный сертификат пользователя хранится в AppSettings.
	/// </summary>
	public sealed class CertificatesControl
	{
		static CertificatesControl _instance;
		readonly Store _store = new Store (StoreLocation.CurrentUser, StoreName.My, true);

		CertificatesControl ()
		{
			AppSettings.Init ();
			UserCertificateThumbprint = AppSettings.GetInstance ().UserCertificateThumbprint;
			AdditionalCertificateThumbprint = String.Empty;
			ValidatingOids = new String[0];
		}

		public static CertificatesControl GetInstance ()
		{
			return _instance ?? (_instance = new CertificatesControl ());
		}

		public String UserCertificateThumbprint { get; set; }
		public String AdditionalCertificateThumbprint { get; set; }

		public String RecipientCertificateThumbprint {
			get { return AppSettings.GetInstance ().RecipientCertificateThumbprint; }
		}

		public String[] ValidatingOids { get; set; }

		public X509Certificate2 UserCertificate {
			get { return _store.GetCertificate (UserCertificateThumbprint); }
		}

		public X509Certificate2 AdditioanalCertificate {
			get { return _store.GetCertificate (AdditionalCertificateThumbprint); }
		}

		public Boolean CheckUserCertificate ()
		{
			var certificate = UserCertificate;
			// Validity is compared with local time, and NotBefore and NotAfter are reported in
			// local time as well; both ends are inclusive.
			return certificate != null && certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter;
		}

		public Boolean CheckOids (X509Certificate2 certificate, String oid)
		{
			if (certificate == null) {
				return false;
			}
			var usages = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension> ()
				.SelectMany (extension => extension.EnhancedKeyUsages.Cast<Oid> ())
				.Select (usage => usage.Value)
				.ToList ();
			// Every OID in ValidatingOids must appear among the certificate's enhanced key usages,
			// and oid must too when it is given. With both empty, any non-null certificate passes.
			// With ValidatingOids empty and an oid the certificate lacks, the result is false.
			return ValidatingOids.All (usages.Contains) && (String.IsNullOrEmpty (oid) || usages.Contains (oid));
		}

		public void ChooseUserCertificate ()
		{
			var certificate = SelectCertificate ();
			if (certificate != null) {
				UserCertificateThumbprint = certificate.Thumbprint;
				SaveUserCertificateThumbprint ();
			}
		}

		/// <summary>
		/// Unlike ChooseUserCertificate, a cancelled dialog clears the thumbprint to empty instead
		/// of keeping the old one.
		/// </summary>
		public String ForceChooseUserCertificate (Boolean save)
		{
			var certificate = SelectCertificate ();
			UserCertificateThumbprint = certificate == null ? String.Empty : certificate.Thumbprint;
			if (save) {
				SaveUserCertificateThumbprint ();
			}
			return UserCertificateThumbprint;
		}

		void SaveUserCertificateThumbprint ()
		{
			AppSettings.GetInstance ().UserCertificateThumbprint = UserCertificateThumbprint;
			AppSettings.GetInstance ().Save ();
		}

		X509Certificate2 SelectCertificate ()
		{
			var certificates = _store.GetCertificates ();
			// Throws instead of opening an empty dialog when the store holds no certificate with a
			// private key.
			if (certificates.Count == 0) {
				throw new ServiceException ("Не найдено ни одного сертификата с закрытым ключом.");
			}
			var selected = X509Certificate2UI.SelectFromCollection (certificates, "Выбор сертификата",
				"Выберите сертификат пользователя", X509SelectionFlag.SingleSelection);
			return selected.Count == 0 ? null : selected[0];
		}
	}
}
