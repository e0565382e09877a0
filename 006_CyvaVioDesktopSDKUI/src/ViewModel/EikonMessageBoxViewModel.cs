using System.Windows;
using System.Windows.Input;
using CyvaVio.Desktop.SDK.UI.Tools;

namespace CyvaVio.Desktop.SDK.UI.ViewModel
{
	/// <summary>
	/// Data of the Eikon message box: its text, caption and buttons. A button sets Result and
	/// closes the dialog; closing without a button leaves Result as it is.
	/// </summary>
	internal class EikonMessageBoxViewModel
	{
		private readonly ICommand _closeCommand;
		private readonly MessageBoxButton _button;

		public EikonMessageBoxViewModel( ICommand closeCommand, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon )
		{
			_closeCommand = closeCommand;
			_button = button;
			Text = messageBoxText;
			Caption = caption;
			OkCommand = new RelayCommand( () => Choose( MessageBoxResult.OK ) );
			YesCommand = new RelayCommand( () => Choose( MessageBoxResult.Yes ) );
			NoCommand = new RelayCommand( () => Choose( MessageBoxResult.No ) );
			CancelCommand = new RelayCommand( () => Choose( MessageBoxResult.Cancel ) );
		}

		public string Text { get; private set; }

		public string Caption { get; private set; }

		public MessageBoxResult Result { get; set; }

		public ICommand OkCommand { get; private set; }

		public ICommand YesCommand { get; private set; }

		public ICommand NoCommand { get; private set; }

		public ICommand CancelCommand { get; private set; }

		public Visibility OkVisibility
		{
			get { return VisibleFor( MessageBoxButton.OK, MessageBoxButton.OKCancel ); }
		}

		public Visibility YesNoVisibility
		{
			get { return VisibleFor( MessageBoxButton.YesNo, MessageBoxButton.YesNoCancel ); }
		}

		public Visibility CancelVisibility
		{
			get { return VisibleFor( MessageBoxButton.OKCancel, MessageBoxButton.YesNoCancel ); }
		}

		/// <summary>
		/// Closes the dialog without choosing a button.
		/// </summary>
		public void OnCloseCommand()
		{
			_closeCommand.Execute( null );
		}

		private void Choose( MessageBoxResult result )
		{
			Result = result;
			OnCloseCommand();
		}

		private Visibility VisibleFor( MessageBoxButton first, MessageBoxButton second )
		{
			return _button == first || _button == second ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
