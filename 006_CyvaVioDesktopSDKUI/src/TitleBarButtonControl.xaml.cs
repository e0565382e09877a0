/*
 * Drives a title-bar strip of minimize, maximize and close buttons that act on whichever window
 * hosts the control. On load it finds that window, subscribes to its StateChanged, sets tooltips
 * and picks the maximize button's images for the current state. Minimize and close first raise
 * MinimizeButtonDown or CloseButtonDown, and a subscriber that sets Handled stops the window
 * action. SetGroupState turns the minimize button into an ungroup button and stops it from
 * minimizing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CyvaVio.Desktop.SDK.UI.Properties;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Interaction logic for TitleBarButtonControl.xaml
	/// </summary>
	public partial class TitleBarButtonControl : UserControl
	{
		public TitleBarButtonControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Set by SetGroupState; while true, the minimize button does not minimize the window.
		/// </summary>
		bool _isGroup;
		/// <summary>
		/// The window found at the last load; this control stays subscribed to its StateChanged
		/// while it is set.
		/// </summary>
		Window _parentWindow;

		// This handler is called only when the element is in a document tree.
		private void OnLoaded( object sender, EventArgs e )
		{
			// A control loaded again drops its handler on the window it had before.
			if( _parentWindow != null )
			{
				_parentWindow.StateChanged -= OnWindowStateChanged;
			}
			// GetWindow yields null when the control is not hosted in a window; the button
			// handlers then do nothing beyond raising their events.
			_parentWindow = Window.GetWindow( this );
			if( _parentWindow != null )
			{
				_parentWindow.StateChanged += OnWindowStateChanged;
			}
			MinimizeButton.ToolTipText = Properties.Resources.Minimize;
			CloseButton.ToolTipText = Properties.Resources.Close;
			// Syncs the maximize button with the window's current state, since StateChanged only
			// reports later changes.
			OnWindowStateChanged( sender, e );
		}

		private void OnWindowStateChanged( WindowState state )
		{
			if( state == WindowState.Maximized )
			{
				MaximizeButton.ToolTipText = Properties.Resources.Restore;
				MaximizeButton.DefaultImage = SpriteHelper.WindowRestoreSprite.Normal;
				MaximizeButton.MouseOverImage = SpriteHelper.WindowRestoreSprite.MouseOver;
				MaximizeButton.MousePressedImage = SpriteHelper.WindowRestoreSprite.Pressed;
			}
			else
			{
				MaximizeButton.ToolTipText = Properties.Resources.Maximize;
				MaximizeButton.DefaultImage = SpriteHelper.WindowMaximizeSprite.Normal;
				MaximizeButton.MouseOverImage = SpriteHelper.WindowMaximizeSprite.MouseOver;
				MaximizeButton.MousePressedImage = SpriteHelper.WindowMaximizeSprite.Pressed;
			}
		}

		private void OnWindowStateChanged( object sender, EventArgs e )
		{
			if( _parentWindow != null )
			{
				OnWindowStateChanged( _parentWindow.WindowState );
			}
		}

		/// <summary>
		/// Runs every subscriber with one shared HandledEventArgs and returns Handled as the last
		/// one left it; with no subscribers it returns false, so the default action runs.
		/// </summary>
		bool RaiseEvent( HandledEventHandler handler )
		{
			if( handler != null )
			{
				HandledEventArgs e = new HandledEventArgs();
				handler( this, e );

				return e.Handled;
			}

			return false;
		}

		void OnMinimizeButtonMouseDown( object sender, EventArgs e )
		{
			if( RaiseEvent( _minimizeButtonDown ) ) return;

			if( this._parentWindow == null )
			{
				return;
			}

			if( !_isGroup )
			{
				_parentWindow.WindowState = WindowState.Minimized;
			}
		}

		void OnMaximizeButtonMouseDown( object sender, EventArgs e )
		{
			if( this._parentWindow == null )
			{
				return;
			}
			// Maximized becomes Normal, while Normal and Minimized both become Maximized. No event
			// is raised first, so subscribers cannot stop this.
			_parentWindow.WindowState = _parentWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule", Justification = "This code is called in the XAML." )]
		void OnCloseButtonMouseDown( object sender, EventArgs e )
		{
			if( RaiseEvent( _closeButtonDown ) ) return;

			if( _parentWindow != null )
			{
				SystemCommands.CloseWindow( this._parentWindow );
			}
		}

		HandledEventHandler _minimizeButtonDown;

		/// <summary>
		/// The loop reads the current delegate, builds the combined one and stores it only if the
		/// field still holds what was read; otherwise it retries with the newer value, so
		/// concurrent adds or removes are not lost. Removing a handler that was never added leaves
		/// the list unchanged.
		/// </summary>
		public event HandledEventHandler MinimizeButtonDown
		{
			add
			{
				HandledEventHandler handler = _minimizeButtonDown;
				HandledEventHandler comparand;
				do
				{
					comparand = handler;
					HandledEventHandler newHandler = comparand + value;
					handler = Interlocked.CompareExchange( ref _minimizeButtonDown, newHandler, comparand );

				} while( (Object)handler != (Object)comparand );
			}
			remove
			{
				HandledEventHandler handler = _minimizeButtonDown;
				HandledEventHandler comparand;
				do
				{
					comparand = handler;
					HandledEventHandler newHandler = comparand - value;
					handler = Interlocked.CompareExchange( ref _minimizeButtonDown, newHandler, comparand );

				} while( (Object)handler != (Object)comparand );
			}
		}

		HandledEventHandler _closeButtonDown;

		public event HandledEventHandler CloseButtonDown
		{
			add
			{
				HandledEventHandler handler = _closeButtonDown;
				HandledEventHandler comparand;
				do
				{
					comparand = handler;
					HandledEventHandler newHandler = comparand + value;
					handler = Interlocked.CompareExchange( ref _closeButtonDown, newHandler, comparand );

				} while( (Object)handler != (Object)comparand );
			}
			remove
			{
				HandledEventHandler handler = _closeButtonDown;
				HandledEventHandler comparand;
				do
				{
					comparand = handler;
					HandledEventHandler newHandler = comparand - value;
					handler = Interlocked.CompareExchange( ref _closeButtonDown, newHandler, comparand );

				} while( (Object)handler != (Object)comparand );
			}
		}

		/// <summary>
		/// Called with no argument it groups; passing false restores the minimize images and
		/// tooltip and lets the button minimize again.
		/// </summary>
		public void SetGroupState( bool grouped = true )
		{
			_isGroup = grouped;
			if( _isGroup )
			{
				MinimizeButton.ToolTipText = Properties.Resources.Ungroup;
				MinimizeButton.DefaultImage = SpriteHelper.WindowUngroupSprite.Normal;
				MinimizeButton.MouseOverImage = SpriteHelper.WindowUngroupSprite.MouseOver;
				MinimizeButton.MousePressedImage = SpriteHelper.WindowUngroupSprite.Pressed;
			}
			else
			{
				MinimizeButton.ToolTipText = Properties.Resources.Minimize;
				MinimizeButton.DefaultImage = SpriteHelper.WindowMinimizeSprite.Normal;
				MinimizeButton.MouseOverImage = SpriteHelper.WindowMinimizeSprite.MouseOver;
				MinimizeButton.MousePressedImage = SpriteHelper.WindowMinimizeSprite.Pressed;
			}
		}
	}
}
