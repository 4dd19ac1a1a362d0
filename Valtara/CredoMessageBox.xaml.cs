/*
 * Code-behind for a modal confirmation dialog. Callers set the message and button captions, show
 * the dialog and read DialogResult, which the click handlers set to true or false before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valtara
{
	public partial class CredoMessageBox
	{
		public CredoMessageBox()
		{
			InitializeComponent();
		}

		public string Message
		{
			set { MessageContent.Text = value; }
		}

		public string OkButtonText
		{
			// The getter casts Content to TextBlock, so it relies on the setter having already
			// replaced the content with one.
			get { return ((TextBlock)Okbutton.Content).Text; }
			set
			{
				Okbutton.Content = new TextBlock { Text = value };
			}
		}

		public string CancelButtonText
		{
			get { return ((TextBlock)Cancelbutton.Content).Text; }
			set
			{
				Cancelbutton.Content = new TextBlock { Text = value };
			}
		}

		private void OkbuttonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void CancelbuttonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
