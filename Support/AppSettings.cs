/*
 * Loads and saves user settings as one XML file through XmlSerializer and keeps a single shared
 * instance. Init must run before GetInstance, which returns null until then. A missing file yields
 * default values, and Save creates the folder before overwriting the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Support
{
	/// <summary>
	/// Настройки пользователя: один XML-файл в каталоге программы внутри LocalApplicationData.
	/// </summary>
	public class AppSettings
	{
		static AppSettings _instance;

		/// <summary>
		/// XmlSerializer calls this constructor before it fills the properties, so any element
		/// missing from the file keeps these defaults.
		/// </summary>
		public AppSettings ()
		{
			DatabasePath = Path.Combine (Folder, "AdditionalOptions.xml");
			UserCertificateThumbprint = String.Empty;
			RecipientCertificateThumbprint = String.Empty;
		}

		public String DatabasePath { get; set; }
		public String UserCertificateThumbprint { get; set; }
		public String RecipientCertificateThumbprint { get; set; }

		static String Folder {
			get {
				return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "RalsaTro", "Valtara");
			}
		}

		static String FilePath {
			get { return Path.Combine (Folder, "Settings.xml"); }
		}

		public static void Init ()
		{
			if (!File.Exists (FilePath)) {
				_instance = new AppSettings ();
				return;
			}
			using (var stream = File.OpenRead (FilePath)) {
				_instance = (AppSettings)new XmlSerializer (typeof (AppSettings)).Deserialize (stream);
			}
		}

		public static AppSettings GetInstance ()
		{
			return _instance;
		}

		public void Save ()
		{
			Directory.CreateDirectory (Folder);
			using (var stream = File.Create (FilePath)) {
				new XmlSerializer (typeof (AppSettings)).Serialize (stream, this);
			}
		}
	}
}
