using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// The tests share the certificate store and the Support singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valtara.Tests
{
	/// <summary>
	/// Points the user's folders at a temporary one and installs the test certificates into its
	/// CurrentUser\My: Data/test.pfx with its private key, Data/nokey.cer without, which is also the
	/// recipient's certificate in CurrentUser\AddressBook.
	/// </summary>
	public static class TestEnvironment
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "valtara-tests-" + Guid.NewGuid().ToString("N"));
		public static readonly X509Certificate2 Certificate;
		public static readonly X509Certificate2 CertificateWithoutKey;

		static TestEnvironment()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
			string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "test.pfx");
			Certificate = new X509Certificate2(pfx, "test");
			CertificateWithoutKey = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "nokey.cer"));
			// Mono's X509Store.Add keeps no private key: certmgr imports it beside the store.
			using (Process certmgr = Process.Start(new ProcessStartInfo("certmgr", "-importKey -c -p test My \"" + pfx + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				certmgr.StandardOutput.ReadToEnd();
				certmgr.WaitForExit();
			}
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			store.Add(Certificate);
			store.Add(CertificateWithoutKey);
			store.Close();
			// The recipient's certificate, as the packer looks for it.
			store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			store.Add(CertificateWithoutKey);
			store.Close();
		}

		/// <summary>
		/// Runs the static constructor before a test touches the settings or the store.
		/// </summary>
		public static void Prepare()
		{
		}

		public static string NewFolder(string name)
		{
			string path = Path.Combine(Folder, Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
