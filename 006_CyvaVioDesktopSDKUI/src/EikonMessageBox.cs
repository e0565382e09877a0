using System.Windows;
using CyvaVio.Desktop.SDK.UI.Tools;
using CyvaVio.Desktop.SDK.UI.ViewModel;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Implements the static class *Eikon MessageBox* to replace the SDK's MessageBox.
	/// This is required because the SDK MessageBox is supposed to be invisble to SDK developers.
	/// </summary>
	public static class EikonMessageBox
	{
		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="owner">The window that owns the message box.</param> 
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( Window owner, string messageBoxText )
		{
			// The short overloads fill in an empty caption, an OK button and no icon, then call
			// the full overload.
			return Show( owner, messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="owner">The window that owns the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specified the title bar caption to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( Window owner, string messageBoxText, string caption )
		{
			return Show( owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="owner">The window that owns the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( Window owner, string messageBoxText, string caption, MessageBoxButton button )
		{
			return Show( owner, messageBoxText, caption, button, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="owner">The window that owns the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <param name="icon">A value that specifies the icon to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon )
		{
			// The RelayCommand wraps dialog.Close, letting the view model close the dialog when a
			// button is chosen.
			var dialog = new EikonMessageBoxDialog( owner );
			var viewModel = new EikonMessageBoxViewModel( new RelayCommand( dialog.Close ), messageBoxText, caption, button, icon );
			dialog.DataContext = viewModel;
			// ShowDialog blocks until the dialog closes, so the result read next is the final one.
			dialog.ShowDialog();
			// If the dialog closes without the view model setting a result, whatever Result holds
			// from construction is returned.
			return viewModel.Result;
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="owner">The window that owns the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <param name="icon">A value that specifies the icon to display.</param>
		/// <param name="defaultResult">A value that specifies the default result.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult )
		{
			var dialog = new EikonMessageBoxDialog( owner );
			var viewModel = new EikonMessageBoxViewModel( new RelayCommand( dialog.Close ), messageBoxText, caption, button, icon );
			// The default result is set before showing, so closing without a choice returns it.
			viewModel.Result = defaultResult;
			dialog.DataContext = viewModel;
			dialog.ShowDialog();
			return viewModel.Result;
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="relativeOwner">The element that own the message box.</param> 
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( FrameworkElement relativeOwner, string messageBoxText )
		{
			return Show( relativeOwner, messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="relativeOwner">The element that own the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specified the title bar caption to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( FrameworkElement relativeOwner, string messageBoxText, string caption )
		{
			return Show( relativeOwner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="relativeOwner">The element that own the message box.</param>
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( FrameworkElement relativeOwner, string messageBoxText, string caption, MessageBoxButton button )
		{
			return Show( relativeOwner, messageBoxText, caption, button, MessageBoxImage.None );
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="relativeOwner">The element that own the message box.</param> 
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <param name="icon">A value that specifies the icon to display.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( FrameworkElement relativeOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon )
		{
			// Same flow as the Window overloads, but the owner is taken from a FrameworkElement,
			// which need not be a window.
			var dialog = new EikonMessageBoxDialog( relativeOwner );
			var viewModel = new EikonMessageBoxViewModel( new RelayCommand( dialog.Close ), messageBoxText, caption, button, icon );
			dialog.DataContext = viewModel;
			dialog.ShowDialog();
			return viewModel.Result;
		}

		/// <summary>
		/// Displays a message box.
		/// </summary>
		/// <param name="relativeOwner">The element that own the message box.</param> 
		/// <param name="messageBoxText">A string that specifies the text to display.</param>
		/// <param name="caption">A string that specifies the title bar caption to display.</param>
		/// <param name="button">A value that specifies which button or buttons to display.</param>
		/// <param name="icon">A value that specifies the icon to display.</param>
		/// <param name="defaultResult">A value that specifies the default result.</param>
		/// <returns>Element of MessageBoxResult</returns>
		public static MessageBoxResult Show( FrameworkElement relativeOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult )
		{
			var dialog = new EikonMessageBoxDialog( relativeOwner );
			var viewModel = new EikonMessageBoxViewModel( new RelayCommand( dialog.Close ), messageBoxText, caption, button, icon );
			viewModel.Result = defaultResult;
			dialog.DataContext = viewModel;
			dialog.ShowDialog();
			return viewModel.Result;
		}
	}
}
