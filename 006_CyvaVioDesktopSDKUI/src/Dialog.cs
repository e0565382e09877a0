using System.Windows;
using System.Windows.Controls.Primitives;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Base window of the SDK dialogs. Its template draws the title bar; the close button there
	/// raises CloseButtonClick. The owner may be a managed window or an element in a native one.
	/// </summary>
	public class Dialog : Window
	{
		public static readonly RoutedEvent CloseButtonClickEvent = EventManager.RegisterRoutedEvent( "CloseButtonClick", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( Dialog ) );

		static Dialog()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof( Dialog ), new FrameworkPropertyMetadata( typeof( Dialog ) ) );
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Dialog"/> class without an owner.
		/// </summary>
		public Dialog()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Dialog"/> class.
		/// </summary>
		/// <param name="owner">The window, or an element of the native window, that owns the dialog.</param>
		public Dialog( FrameworkElement owner )
		{
			ModalDialogHelper.ApplyTo( this, owner );
		}

		public event RoutedEventHandler CloseButtonClick
		{
			add { AddHandler( CloseButtonClickEvent, value ); }
			remove { RemoveHandler( CloseButtonClickEvent, value ); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var closeButton = GetTemplateChild( "PART_CloseButton" ) as ButtonBase;
			if( closeButton != null )
			{
				closeButton.Click += ( sender, e ) => RaiseEvent( new RoutedEventArgs( CloseButtonClickEvent, this ) );
			}
		}
	}
}
