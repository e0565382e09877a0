using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using CyvaVio.Desktop.SDK.UI;
using CyvaVio.Desktop.SDK.UI.ViewModel;
using CyvaVio.Desktop.SDK.UI.Tools;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Implements the Eikon dialog box for display messages instead of System MessageBox.
	/// </summary>
	internal partial class EikonMessageBoxDialog : Dialog
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EikonMessageBoxDialog"/> class.
		/// </summary>
		/// <param name="owner">The window that owns the dialog.</param>
		public EikonMessageBoxDialog( FrameworkElement owner )
			: base( owner )
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EikonMessageBoxDialog"/> class without an owner.
		/// </summary>
		public EikonMessageBoxDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Called before KeyDown routed event is invoked.
		/// </summary>
		/// <param name="e">The KeyEventArgs that contains the event data.</param>
		protected override void OnKeyDown( KeyEventArgs e )
		{
			switch( e.Key )
			{
				case Key.Escape:
					ExecuteOnCloseCommand();
					break;
				default:
					base.OnKeyDown( e );
					break;
			}
		}

		/// <summary>
		/// Called when the user pressed the Close button.
		/// </summary>
		/// <param name="sender">The source of event.</param>
		/// <param name="e">The RoutedEventArgs that contains the event data.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule", Justification = "This code is called in the XAML." )]
		private void Dialog_CloseButtonClick( object sender, RoutedEventArgs e )
		{
			ExecuteOnCloseCommand();
		}

		/// <summary>
		/// Executes the close command.
		/// </summary>
		private void ExecuteOnCloseCommand()
		{
			var viewModel = this.DataContext as EikonMessageBoxViewModel;
			if( viewModel != null )
			{
				viewModel.OnCloseCommand();
			}
		}

		private void OnTextBlockSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// Empty text gives no size to fit, so the dialog keeps its size.
			if( string.IsNullOrEmpty( MessageText.Text ) )
			{
				return;
			}

			// Only update the dialog size the first time when the text block is rendered
			if( !double.IsNaN( MessageText.Width ) ||
				!double.IsNaN( MessageText.Height ) )
			{
				return;
			}

			// The size before fitting is kept to shift the dialog by half the growth when
			// recentering.
			var savedWidth = this.Width;
			var savedHeight = this.Height;

			// The text block is fixed at its measured size; the extra 5 pixels give the last
			// characters a little room.
			MessageText.Width = MessageText.ActualWidth + 5;
			MessageText.Height = MessageText.ActualHeight;

			// Adjust the dialog width to accommodate the textblock width

			const double padding = 15 + 15 + 15;
			// 45 pixels of horizontal room around the text, e.g. text 300 wide gives a dialog 345
			// wide.
			var dialogWidth = MessageText.ActualWidth + padding;

			this.Width = dialogWidth;
			// The height grows with the text but stays 100 pixels below the primary screen height;
			// 200 pixels of text gives 300.
			this.Height = Math.Min(MessageText.ActualHeight + 100,SystemParameters.PrimaryScreenHeight - 100);

			// Recenter the dialog based on the new width

			if( this.Owner != null )
			{
				if( this.Owner.WindowState == WindowState.Maximized )
				{
					// With a maximized owner the dialog is moved by half its change in size,
					// keeping its center where it was.
					this.Left -= ( this.ActualWidth - savedWidth ) / 2;
					this.Top -= ( this.ActualHeight - savedHeight ) / 2;
				}
				else
				{
					// Otherwise it is centered on the owner's bounds.
					this.Left = this.Owner.Left + ( ( this.Owner.Width - this.ActualWidth ) / 2 );
					this.Top = this.Owner.Top + ( ( this.Owner.Height - this.ActualHeight ) / 2 );
				}
			}
		}
	}
}
