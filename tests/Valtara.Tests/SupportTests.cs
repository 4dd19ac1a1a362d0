/*
 * Tests Support helpers against the certificates and temporary folders set up by TestEnvironment.
 * It covers store lookup by thumbprint with and without a required private key,
 * CertificatesControl's checks, AppSettings persistence, DBUtils option sets surviving a reopen,
 * and code lists read from RequestTypeRegionCodes.xml beside the test binaries.
 * CertificatesControl and AppSettings are singletons, so their state carries over from one test to
 * the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Support;
using Xunit;

namespace Valtara.Tests
{
	public class SupportTests
	{
		/// <summary>
		/// Extended key usage identifiers, used as ValidatingOids and as the extra OID passed to
		/// CheckOids.
		/// </summary>
		const string ClientAuth = "1.3.6.1.5.5.7.3.2";
		const string EmailProtection = "1.3.6.1.5.5.7.3.4";
		const string CodeSigning = "1.3.6.1.5.5.7.3.3";

		public SupportTests()
		{
			TestEnvironment.Prepare();
		}

		[Fact]
		public void StoreFindsCertificatesByThumbprint()
		{
			// With the third argument true, only certificates that have a private key are
			// returned, so the keyless one is null here.
			Store withKey = new Store(StoreLocation.CurrentUser, StoreName.My, true);
			X509Certificate2 found = withKey.GetCertificate(TestEnvironment.Certificate.Thumbprint);
			Assert.Equal(TestEnvironment.Certificate.Thumbprint, found.Thumbprint);
			Assert.True(found.HasPrivateKey);
			Assert.Null(withKey.GetCertificate(TestEnvironment.CertificateWithoutKey.Thumbprint));
			// An empty thumbprint, or a well-formed one that matches nothing, yields null rather
			// than an exception.
			Assert.Null(withKey.GetCertificate(""));
			Assert.Null(withKey.GetCertificate(new string('0', 40)));
			// Passing false also admits certificates without a private key.
			Assert.NotNull(new Store(StoreLocation.CurrentUser, StoreName.My, false).GetCertificate(TestEnvironment.CertificateWithoutKey.Thumbprint));
		}

		[Fact]
		public void CertificatesControlChecksTheUserCertificate()
		{
			CertificatesControl control = CertificatesControl.GetInstance();
			control.UserCertificateThumbprint = TestEnvironment.Certificate.Thumbprint;
			Assert.True(control.CheckUserCertificate());
			control.AdditionalCertificateThumbprint = TestEnvironment.Certificate.Thumbprint;
			Assert.NotNull(control.AdditioanalCertificate);

			// Outcomes follow the test certificate's key usages: with ClientAuth alone it passes
			// for no extra OID or EmailProtection but fails for CodeSigning, and requiring
			// CodeSigning fails too.
			control.ValidatingOids = new[] { ClientAuth };
			Assert.True(control.CheckOids(control.UserCertificate, ""));
			Assert.True(control.CheckOids(control.UserCertificate, EmailProtection));
			Assert.False(control.CheckOids(control.UserCertificate, CodeSigning));
			control.ValidatingOids = new[] { ClientAuth, CodeSigning };
			Assert.False(control.CheckOids(control.UserCertificate, ""));
			Assert.False(control.CheckOids(null, ""));

			// The store lookup behind UserCertificate needs a private key, so the keyless
			// certificate leaves it null; the thumbprint is cleared afterwards.
			control.UserCertificateThumbprint = TestEnvironment.CertificateWithoutKey.Thumbprint;
			Assert.Null(control.UserCertificate);
			Assert.False(control.CheckUserCertificate());
			control.UserCertificateThumbprint = "";
		}

		[Fact]
		public void AppSettingsAreKeptAcrossInit()
		{
			// Init reloads from disk, so reading the value after a second Init shows that Save
			// persisted it; DatabasePath lies under Folder because TestEnvironment redirects the
			// XDG folders.
			AppSettings.Init();
			AppSettings.GetInstance().UserCertificateThumbprint = TestEnvironment.Certificate.Thumbprint;
			AppSettings.GetInstance().Save();
			AppSettings.Init();
			Assert.Equal(TestEnvironment.Certificate.Thumbprint, AppSettings.GetInstance().UserCertificateThumbprint);
			Assert.StartsWith(TestEnvironment.Folder, AppSettings.GetInstance().DatabasePath);
		}

		[Fact]
		public void OptionSetsAreKeptInTheDatabaseFile()
		{
			string path = Path.Combine(TestEnvironment.NewFolder("db"), "options.xml");
			// Changes made through the header and body objects are written to the file, as the
			// reopened instance shows, with a null Oktmo staying null.
			DBUtils db = new DBUtils(path);
			AdditionalOptionHeader first = db.AddAdditionalOption("first");
			AdditionalOptionHeader second = db.AddAdditionalOption("second");
			Assert.NotEqual(first.ID, second.ID);
			AdditionalOptionsBody body = db.GetAdditionalOption(second.ID);
			body.RegionCode = "77";
			body.TypeCode = "1";
			body.Okato = "45286555000";
			body.Oktmo = null;
			second.Name = "renamed";
			db.RemoveAddOptions(first.ID);

			DBUtils reopened = new DBUtils(path);
			AdditionalOptionHeader kept = reopened.GetAdditionalOptions().Single();
			Assert.Equal(second.ID, kept.ID);
			Assert.Equal("renamed", kept.Name);
			AdditionalOptionsBody keptBody = reopened.GetAdditionalOption(kept.ID);
			Assert.Equal(new[] { "77", "1", "45286555000", null }, new[] { keptBody.RegionCode, keptBody.TypeCode, keptBody.Okato, keptBody.Oktmo });
			// A new ID exceeds the highest one still kept, even after the lower ID was removed.
			Assert.True(reopened.AddAdditionalOption("third").ID > second.ID);
		}

		[Fact]
		public void CodeListsAreReadFromTheDataFile()
		{
			string error = null;
			// Region 77 comes from the data file, the request type list is empty, and error stays
			// null on success.
			Assert.Equal("Москва", RequestTypeRegionCodeGetter.GetRegions(ref error).Single(region => region.Code == "77").Name);
			Assert.Empty(RequestTypeRegionCodeGetter.GetRequestTypes(ref error));
			Assert.Null(error);

			// With the data file moved away, GetRegions returns an empty list and sets error to a
			// message naming the file; finally moves it back for later tests.
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RequestTypeRegionCodes.xml");
			File.Move(path, path + ".moved");
			try
			{
				Assert.Empty(RequestTypeRegionCodeGetter.GetRegions(ref error));
				Assert.Contains("RequestTypeRegionCodes.xml", error);
			}
			finally
			{
				File.Move(path + ".moved", path);
			}
		}
	}
}
