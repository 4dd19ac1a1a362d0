/*
 * Starts the application from command-line arguments and either runs a one-shot certificate task
 * and exits, or leaves `PackerParameters` ready for the rest of the program. `OnStartup` parses
 * arguments into `Parameters`, then works through `CertificatesControl`: it checks that a
 * certificate exists, exports the user certificate's details to XML, lets the user change the
 * certificate, or resolves signer and recipient thumbprints. Each one-shot branch closes `Logger`
 * and calls `Environment.Exit` with its own code. `OnExit` later uses `PackerParameters` to delete
 * the source folder and extra files. `CatchException` turns unhandled errors into messages and
 * exits with -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using Support;
using Support.API;
using Valtara.Bl;
using Valtara.Properties;

namespace Valtara
{
	public partial class App : Application
	{
		/// <summary>
		/// Filled from the command line in `OnStartup`; every later branch reads its flags and
		/// paths.
		/// </summary>
		public static Parameters Parameters { get; private set; }

		/// <summary>
		/// Set on each startup path that does not exit; `OnExit` reads it to decide what to delete.
		/// </summary>
		public static PackerParameters PackerParameters { get; private set; }

		public static ILogger Logger { get; private set; }

		protected override void OnStartup(StartupEventArgs startupEventArgs)
		{
			// Runs before `base.OnStartup` so the shutdown mode and UI language are set before
			// anything is shown.
			Configure();
			base.OnStartup(startupEventArgs);
			// Set before the try block so every exit path below can call `Close` on it.
			Logger = new DummyLogger();
			try
			{
				Parameters = new Parameters(startupEventArgs.Args);
				// Check-only mode: the extra thumbprint takes priority over the user thumbprint,
				// and the exit code is 0 when that certificate resolves and -1 when it does not.
				if (Parameters.CheckForExist)
				{
					X509Certificate2 x509Certificate = null;
					if (!string.IsNullOrEmpty(Parameters.RCID))
					{
						CertificatesControl.GetInstance().AdditionalCertificateThumbprint = Parameters.RCID;
						x509Certificate = CertificatesControl.GetInstance().AdditioanalCertificate;
					}
					else if (!string.IsNullOrEmpty(Parameters.NCID))
					{
						CertificatesControl.GetInstance().UserCertificateThumbprint = Parameters.NCID;
						x509Certificate = CertificatesControl.GetInstance().UserCertificate;
					}
					Logger.Close();
					Environment.Exit((x509Certificate != null) ? 0 : -1);
					return;
				}
				if (!Parameters.DontEncrypt)
				{
					// Reads the property only for its side effects, inside the try, so an
					// `ArgumentException` raised while resolving it is shown as a command-line
					// error.
					_ = CertificatesControl.GetInstance().UserCertificate;
				}
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(string.Format(Valtara.Properties.Resources.CommandLineArgumentsError, ex.Message), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
				Logger.Close();
				Environment.Exit(-1);
				return;
			}
			if (Parameters.OnlyGetInfo)
			{
				// Built with no paths or thumbprints, so `OnExit` still finds a non-null object.
				PackerParameters = new PackerParameters(null, null, null, false);
				try
				{
					string thumbprint = CertificatesControl.GetInstance().ForceChooseUserCertificate(false);
					CertificatesControl.GetInstance().ValidatingOids = Parameters.Oids;
					// Keeps asking for another certificate until the chosen one passes the OID
					// check or the chooser returns an empty thumbprint; Cancel ends the process at
					// once.
					while (!string.IsNullOrEmpty(thumbprint) && !CertificatesControl.GetInstance().CheckOids(CertificatesControl.GetInstance().UserCertificate, ""))
					{
						if (MessageBox.Show("Отсутствуют необходимые полномочия - выберите другой сертификат", "Внимание", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
						{
							Logger.Close();
							Environment.Exit(1);
							return;
						}
						thumbprint = CertificatesControl.GetInstance().ForceChooseUserCertificate(false);
					}
					WriteUserCertificateInfoToFile();
				}
				catch (ServiceException)
				{
				}
				Logger.Close();
				// Info mode always exits with code 1, whether or not a file was written.
				Environment.Exit(1);
				return;
			}
			if (!string.IsNullOrEmpty(Parameters.NCID))
			{
				CertificatesControl.GetInstance().UserCertificateThumbprint = Parameters.NCID;
			}
			if (!string.IsNullOrEmpty(Parameters.RCID))
			{
				CertificatesControl.GetInstance().AdditionalCertificateThumbprint = Parameters.RCID;
			}
			if (Parameters.IsUserCertificateChanger)
			{
				try
				{
					CertificatesControl.GetInstance().ChooseUserCertificate();
				}
				catch (ServiceException)
				{
				}
				Logger.Close();
				Environment.Exit(1);
				return;
			}
			if (!Parameters.DontEncrypt)
			{
				CertificatesControl instance = CertificatesControl.GetInstance();
				if (!string.IsNullOrEmpty(Parameters.UserCertificateThumbprint))
				{
					instance.UserCertificateThumbprint = Parameters.UserCertificateThumbprint;
				}
				// An invalid stored certificate, or a forced choice, clears the thumbprint first
				// and then opens the chooser.
				if (!instance.CheckUserCertificate() || Parameters.ForceSelectUserCert)
				{
					instance.UserCertificateThumbprint = "";
					instance.ChooseUserCertificate();
				}
				PackerParameters = new PackerParameters(instance.UserCertificateThumbprint, instance.RecipientCertificateThumbprint, Parameters.Path, Parameters.DontEncrypt)
				{
					AdditionalInfoFiles = Parameters.AdditionalFiles,
					IgnoreSignExt = Parameters.IgnoreSignExt,
					IgnoreSignFiles = Parameters.IgnoreSignFiles,
					SignExt = Parameters.SignExt,
					SignFiles = Parameters.SignFiles,
					OnlySignFiles = Parameters.OnlySignFiles,
					AdditionalCertificateThumbPrint = instance.AdditionalCertificateThumbprint
				};
				// Returning here keeps the unencrypted parameters below from replacing these.
				return;
			}
			// No encryption means no signer or recipient thumbprints are passed on.
			PackerParameters = new PackerParameters(null, null, Parameters.Path, Parameters.DontEncrypt)
			{
				AdditionalInfoFiles = Parameters.AdditionalFiles,
				IgnoreSignExt = Parameters.IgnoreSignExt,
				IgnoreSignFiles = Parameters.IgnoreSignFiles,
				SignExt = Parameters.SignExt,
				SignFiles = Parameters.SignFiles,
				OnlySignFiles = Parameters.OnlySignFiles
			};
		}

		protected void WriteUserCertificateInfoToFile()
		{
			// If no certificate was chosen, no file is written.
			if (string.IsNullOrWhiteSpace(CertificatesControl.GetInstance().UserCertificateThumbprint))
			{
				return;
			}
			X509Certificate2 userCertificate = CertificatesControl.GetInstance().UserCertificate;
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", ""));
			XmlElement infoElement = xmlDocument.CreateElement("CertificateInfo");
			xmlDocument.AppendChild(infoElement);
			XmlElement element = xmlDocument.CreateElement("UserCertificateThumbprint");
			element.AppendChild(xmlDocument.CreateTextNode(userCertificate.Thumbprint));
			infoElement.AppendChild(element);
			// Maps OID values to friendly names from the extended key usage extension; only the
			// first non-empty name for each OID is kept, while every non-empty OID is written as
			// its own element.
			Dictionary<string, string> oidNames = new Dictionary<string, string>();
			foreach (X509Extension x509Extension in userCertificate.Extensions)
			{
				X509EnhancedKeyUsageExtension x509EnhancedKeyUsageExtension = x509Extension as X509EnhancedKeyUsageExtension;
				if (x509EnhancedKeyUsageExtension != null)
				{
					foreach (Oid oid in x509EnhancedKeyUsageExtension.EnhancedKeyUsages)
					{
						if (!string.IsNullOrEmpty(oid.Value))
						{
							if (!oidNames.ContainsKey(oid.Value) && !string.IsNullOrEmpty(oid.FriendlyName))
							{
								oidNames.Add(oid.Value, oid.FriendlyName);
							}
							element = xmlDocument.CreateElement("OID");
							element.AppendChild(xmlDocument.CreateTextNode(oid.Value));
							infoElement.AppendChild(element);
						}
					}
				}
			}
			this.AddFixedOidNames(oidNames);
			element = xmlDocument.CreateElement("NotAfter");
			// Uses `DateTime.ToString()` with no format, so the text follows the current culture.
			element.AppendChild(xmlDocument.CreateTextNode(userCertificate.NotAfter.ToString()));
			infoElement.AppendChild(element);
			// Values come back unquoted, so a comma inside a value looks the same as a separator
			// after the split below.
			string subject = userCertificate.SubjectName.Decode(X500DistinguishedNameFlags.DoNotUsePlusSign | X500DistinguishedNameFlags.DoNotUseQuotes);
			List<string> subjectParts = subject.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
			// Walks backwards and joins any fragment without '=' onto the one before it: "CN=A, B,
			// O=C" splits into "CN=A", " B", " O=C" and becomes "CN=A, B" and " O=C".
			for (int i = subjectParts.Count - 1; i > 0; i--)
			{
				if (!subjectParts[i].Contains('='))
				{
					subjectParts[i - 1] += "," + subjectParts[i];
					subjectParts.RemoveAt(i);
				}
			}
			foreach (string subjectPart in subjectParts)
			{
				string[] parts = subjectPart.Split(new string[] { "=" }, StringSplitOptions.None);
				// Spaces become underscores so the attribute name can be used as an XML element
				// name.
				string name = parts[0].Trim().Replace(" ", "_");
				// Names such as "OID.x.y" are replaced by a friendly name from the collected or
				// fixed names, or by a placeholder name when none is known.
				if (name.ToUpper().IndexOf("OID.") == 0)
				{
					name = name.ToUpper().Remove(0, 4).Trim();
					string oidName;
					if (!oidNames.TryGetValue(name, out oidName))
					{
						oidName = "Неизвестный_параметр";
					}
					name = oidName;
				}
				Regex regex = new Regex("[\\s,\\.\"]");
				regex.Replace(parts[0].Trim(), "_");
				element = xmlDocument.CreateElement(name);
				element.AppendChild(xmlDocument.CreateTextNode(parts[1].Trim()));
				infoElement.AppendChild(element);
			}
			// Writes the document to the info file path given on the command line.
			xmlDocument.Save(Parameters.InfoFilePath);
		}

		/// <summary>
		/// Adds names for two fixed OIDs that the subject may contain, both under the same element
		/// name.
		/// </summary>
		private void AddFixedOidNames(Dictionary<string, string> oidNames)
		{
			oidNames.Add("1.2.840.113549.1.9.8", "Неструктурированный_адрес");
			oidNames.Add("1.2.840.113549.1.9.2", "Неструктурированный_адрес");
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// When files are only being signed, the source folder and extra info files are left in
			// place; otherwise both are deleted, the folder recursively.
			if (!PackerParameters.OnlySignFiles)
			{
				if (Directory.Exists(PackerParameters.SourcePath))
				{
					Directory.Delete(PackerParameters.SourcePath, true);
				}
				foreach (string text in PackerParameters.AdditionalInfoFiles)
				{
					File.Delete(text);
				}
			}
			base.OnExit(e);
		}

		private void Configure()
		{
			// Closing windows does not end the process; the program ends through explicit shutdown
			// or `Environment.Exit`.
			base.ShutdownMode = ShutdownMode.OnExplicitShutdown;
			// Sets the default WPF language to the current culture, so bound values are formatted
			// in that culture.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
		}

		/// <summary>
		/// Starts this same executable with the given arguments and blocks until it exits,
		/// returning its exit code, or 0 if no process was started.
		/// </summary>
		public static int Run(string parameters)
		{
			using (Process process = Process.Start(Assembly.GetExecutingAssembly().Location, parameters))
			{
				if (process == null)
				{
					return 0;
				}
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		/// <summary>
		/// Shows a message chosen by exception type, marks the exception handled, closes the logger
		/// and ends the process with -1.
		/// </summary>
		private void CatchException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (e.Exception is DllNotFoundException)
			{
				MessageBox.Show(e.Exception.Message, "Файл не найден.", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else if (e.Exception is CommunicationException)
			{
				// For communication errors, the inner web status picks the message: name
				// resolution points to internet settings, protocol error to proxy settings, any
				// other inner error shows its own text.
				WebException webException = e.Exception.InnerException as WebException;
				if (webException != null && webException.Status == WebExceptionStatus.NameResolutionFailure)
				{
					MessageBox.Show("Не удалось связаться с удаленным сервером. Проверьте настройки интернет-соединения");
				}
				else if (webException != null && webException.Status == WebExceptionStatus.ProtocolError)
				{
					MessageBox.Show("Не удалось связаться с удаленным сервером. Проверьте настройки прокси сервера");
				}
				else if (webException != null && webException.InnerException != null)
				{
					MessageBox.Show(webException.InnerException.Message);
				}
				else
				{
					MessageBox.Show("Не удалось связаться с удаленным сервером. Проверьте настройки интернет-соединения и(или) прокси сервера");
				}
			}
			else
			{
				// For all other errors, the message names the log file and the support address.
				MessageBox.Show(string.Format(Valtara.Properties.Resources.SendLogMessage, LogFileName, Valtara.Properties.Resources.SupportMail), "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			e.Handled = true;
			Logger.Close();
			Environment.Exit(-1);
		}

		public static string LogFileName
		{
			get
			{
				// The log file sits in a fixed subfolder of the user's local application data
				// folder.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalsaTro\\Valtara", "Log.txt");
			}
		}
	}
}
