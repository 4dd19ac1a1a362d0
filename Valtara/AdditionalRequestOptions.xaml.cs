/*
 * Dialog that edits request parameters through a ParamsDataContext built from the caller's
 * RequestParams, and hands them back as a new RequestParams through ParamsData. On load it binds
 * the code boxes, the OK button and the options grid to that single context and works out its
 * starting IsValid. After that, validation errors, grid selection and the add and delete buttons
 * all change the same context. Cancel can first ask for confirmation.
 */
using System.Windows;
using System.Windows.Controls;
using Support;
using System.Runtime.CompilerServices;
using Valtara.Properties;

namespace Valtara
{
	/// <summary>
	/// Interaction logic for AdditionalRequestOptions.xaml
	/// </summary>
	public partial class AdditionalRequestOptions : Window
	{
		/// <summary>
		/// When true, Cancel shows a confirmation box before closing. It is set through
		/// NeedAdditionQuestionOncancel and is false by default.
		/// </summary>
		bool _additionalQuestionOnCancel;
		readonly ParamsDataContext _context;

		public AdditionalRequestOptions(RequestParams reqParams)
		{
			_context = new ParamsDataContext(reqParams);
			InitializeComponent();
			_additionalQuestionOnCancel = false;
		}

		public bool NeedAdditionQuestionOncancel
		{
			set { _additionalQuestionOnCancel = value; }
			get { return _additionalQuestionOnCancel; }
		}

		public RequestParams ParamsData
		{
			get
			{
				// Each read builds a fresh RequestParams from the context's current Okato, Oktmo,
				// region, type and archive path, so edits made in the dialog reach the caller only
				// through this getter.
				return new RequestParams
				{
					Okato = _context.Okato,
					Oktmo = _context.Oktmo,
					Region = _context.ChoosedRegion,
					RequestType = _context.ChoosedType,
					ArhivePath = _context.ArchivePath
				};
			}

		}



		private void OkButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		private void CancelbuttonClick(object sender, RoutedEventArgs e)
		{
			if (_additionalQuestionOnCancel)
			{
				var result = new CredoMessageBox
				{
					Message = Valtara.Properties.Resources.AddReqParamsCancelMesssage,
					OkButtonText = "Продолжить",
					CancelButtonText = "Отменить",
					Title = "Предупреждение"
				}.ShowDialog();
				// ShowDialog returns a nullable bool: only an explicit true keeps this dialog
				// open, while false or null falls through to closing with DialogResult false.
				if (result != null && result.Value)
					return;
			}


			this.DialogResult = false;
			this.Close();
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			RegionCodeEdit.DataContext = _context;
			RequestCodeEdit.DataContext = _context;
			OktmoCodeEdit.DataContext = _context;
			OkatoCodeEdit.DataContext = _context;
			OptionsDataGrid.ItemsSource = _context.Options;
			OkButton.DataContext = _context;


			// Applies the code boxes' own rules to the starting values: an empty Okato fails but
			// an empty Oktmo passes, and region and type must both be non-empty.
			var okatoChecked = new OkatoValidationValue().Validate(_context.Okato, null).IsValid;
			var oktmoChecked = new OktmoValidationValue().Validate(_context.Oktmo, null).IsValid;

			_context.IsValid = okatoChecked && oktmoChecked &&
							  !string.IsNullOrEmpty(_context.ChoosedRegion) && 
							  !string.IsNullOrEmpty(_context.ChoosedType);

		}

		private void OkatoCodeEditError(object sender, ValidationErrorEventArgs e)
		{
			// Shared by both code boxes; it clears IsValid when an error is added. Once the input is
			// corrected, the property's setter sets it back to true before the error is removed.
			if (e.Action == ValidationErrorEventAction.Added)
				_context.IsValid = false;
		}

		private void OptionsDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A cleared selection gives null here, so the context keeps the last selected id.
			var editOption = OptionsDataGrid.SelectedItem as AdditionalOptionHeader;
			if (editOption != null)
				_context.SetSelectedId(editOption.ID);
		}

		private void AddRowClicked(object sender, RoutedEventArgs e)
		{
			_context.AddOption();
		}

		private void DeleteRowClicked(object sender, RoutedEventArgs e)
		{
			var deletedOption = OptionsDataGrid.SelectedItem as AdditionalOptionHeader;
			if (deletedOption != null)
				_context.RemoveOption(deletedOption);
		}

	}
}
