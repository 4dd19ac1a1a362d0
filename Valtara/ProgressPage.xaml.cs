using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Support;
using Valtara.Bl;

namespace Valtara
{
	/// <summary>
	/// Main window: runs the packer with the parameters that App built and shows its progress.
	/// </summary>
	public partial class ProgressPage : Window
	{
		Packer _packer;

		public ProgressPage()
		{
			InitializeComponent();
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			_packer = new Packer(App.PackerParameters, App.Logger);
			_packer.OnPercentChanged += PackerPercentChanged;
			_packer.UserCertificateRequired += PackerUserCertificateRequired;
			_packer.BeginProcess(PackerProcessEnded, null);
		}

		private void PackerPercentChanged(int percent, string message)
		{
			// Raised on the packer's thread.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressBar.Value = percent;
				MessageText.Text = message;
			}));
		}

		private void PackerUserCertificateRequired(object sender, CertificateRequiredEventArguments e)
		{
			// Packer asks again while the thumbprint it gets names no certificate; null ends that.
			Dispatcher.Invoke(new Action(() =>
			{
				string thumbprint = CertificatesControl.GetInstance().ForceChooseUserCertificate(false);
				e.CertificateThumbprint = string.IsNullOrEmpty(thumbprint) ? null : thumbprint;
			}));
		}

		private void PackerProcessEnded(IAsyncResult result)
		{
			// EndInvoke runs on the window's thread, so that a failure reaches App.CatchException.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				_packer.EndInvoke(result);
				if (!App.PackerParameters.OnlySignFiles)
				{
					SaveArchive();
				}
				Application.Current.Shutdown();
			}));
		}

		private void SaveArchive()
		{
			// The archive lies inside the source folder, which App.OnExit deletes.
			string archivePath = App.PackerParameters.DestinationPath;
			string destination;
			if (App.Parameters.SaveToParentFolder)
			{
				destination = Path.Combine(new DirectoryInfo(App.PackerParameters.SourcePath).Parent.FullName, Path.GetFileName(archivePath));
			}
			else
			{
				SaveFileDialog dialog = new SaveFileDialog
				{
					FileName = Path.GetFileName(archivePath),
					Filter = "Архив запроса (*.zip)|*.zip"
				};
				if (dialog.ShowDialog(this) != true)
				{
					return;
				}
				destination = dialog.FileName;
			}
			File.Delete(destination);
			File.Move(archivePath, destination);
		}
	}
}
