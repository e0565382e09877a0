/*
 * Gives a WPF window an owner from a framework element for use as a dialog, including when that
 * element is hosted inside a native window. ApplyTo creates a helper bound to the target window's
 * events. If the owner belongs to a WPF Window, it only sets Owner and subscribes to nothing.
 * Otherwise it takes the element's HwndSource, using the native parent handle if one is found. It
 * then centers the window itself when CenterOwner is requested. While the dialog runs modally, it
 * disables the native owner and keeps the dialog topmost, and it undoes both when the dialog
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using CyvaVio.Desktop.SDK.UI.Tools;
using WindowsPoint = System.Windows.Point;

namespace CyvaVio.Desktop.SDK.UI
{
    class ModalDialogHelper
    {
        /// <summary>
        /// Set only in the native-owner case and used for centering; stays null when a managed
        /// owner was found.
        /// </summary>
        readonly HwndSource nativeHwndSource;
        readonly Window target;
        /// <summary>
        /// Handle that gets disabled and re-enabled. It is the parent of the HwndSource's window
        /// when one exists, otherwise that window itself.
        /// </summary>
        readonly IntPtr nativeOwnerHwnd;

        bool IsOwnedByNativeWindow
        {
            get { return nativeOwnerHwnd != IntPtr.Zero; }
        }

        private ModalDialogHelper(Window target, FrameworkElement owner)
        {
            this.target = target;

            var managedOwner = owner as Window ?? Window.GetWindow(owner);
            if (managedOwner != null)
            {
                // WPF handles ownership, centering and modality itself for a managed owner, so no
                // event handlers are needed here.
                target.Owner = managedOwner;
                return;
            }

            // If the _owner is not a managed window, retrieve the HwndSource for possible native window handle
            nativeHwndSource = (HwndSource)PresentationSource.FromVisual(owner);
            if (nativeHwndSource == null)
                throw new ArgumentException("The specified owner does neither belong a native window nor to a managed one.", "owner");

            // Determines the native owner Hwnd: if the _owner element is null or has no corresponding HwndSource, find the parent HwndSource
            nativeOwnerHwnd = nativeHwndSource.Handle;
            IntPtr nativeParentHwnd;
            // Prefers the parent window's handle, so the top-level native window is disabled
            // rather than only the hosted child.
            if (TryGetNativeParentHwnd(nativeHwndSource, out nativeParentHwnd))
                nativeOwnerHwnd = nativeParentHwnd;

            // Routing on the target window events
            target.SourceInitialized += TargetOnSourceInitialized;
            // These subscriptions keep the helper alive through the target window's events, which
            // is why ApplyTo can drop the new instance.
            target.ContentRendered += TargetOnContentRendered;
            target.Closed += TargetOnClosed;
        }

        bool IsModal
        {
            // True while a modal loop such as ShowDialog runs on this thread; Show leaves it
            // false, so owner disabling is skipped for non-modal use.
            get { return ComponentDispatcher.IsThreadModal; }
        }

        public static void ApplyTo(Window target, FrameworkElement owner)
        {
            new ModalDialogHelper(target, owner);
        }

        static bool TryGetNativeParentHwnd(HwndSource hwndSource, out IntPtr parentHwnd)
        {
            parentHwnd = NativeWindowHelper.FindParent(hwndSource.Handle);

            return parentHwnd != IntPtr.Zero;
        }

        void CenterWindow()
        {
            if (nativeHwndSource == null)
                throw new InvalidOperationException("CenterWindow should be called only when the owner is a native window");

            // The rectangle comes from the HwndSource's own window, not the parent used for
            // enabling, and is in device pixels.
            var ownerRect = NativeWindowHelper.GetWindowRectangle(nativeHwndSource);

            var ownerLeft = ownerRect.Left;
            var ownerWidth = ownerRect.Width;
            var ownerTop = ownerRect.Top;
            var ownerHeight = ownerRect.Height;

            // Convert device pixels to WPF units
            var wpfTransform = nativeHwndSource.CompositionTarget.TransformFromDevice;
            // Width and height go through the same transform as a point, which converts them
            // correctly as long as the transform only scales.
            WindowsPoint wpfOwnerSize = wpfTransform.Transform(new WindowsPoint(ownerWidth, ownerHeight));
            WindowsPoint wpfOwnerLocation = wpfTransform.Transform(new WindowsPoint(ownerLeft, ownerTop));

            // Manual startup location keeps WPF from repositioning the window after these values
            // are set.
            target.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centers the target over the owner. For example, an owner at (100,100) sized 800x600
            // at scale 1 with a 400x300 dialog puts it at Left 300 and Top 250.
            target.Left = wpfOwnerLocation.X + (wpfOwnerSize.X - target.ActualWidth) / 2;
            target.Top = wpfOwnerLocation.Y + (wpfOwnerSize.Y - target.ActualHeight) / 2;
        }

        void EnableOwner(bool isEnabled)
        {
            if (!IsOwnedByNativeWindow)
                throw new InvalidOperationException("EnableOwner should be called only when the owner is a native window");

            NativeWindowHelper.EnableWindow(nativeOwnerHwnd, isEnabled);
        }

        void TargetOnClosed(object sender, EventArgs eventArgs)
        {
            if (IsOwnedByNativeWindow && IsModal)
            {
                // Re-enables the native owner before the dialog goes away, so the user can work
                // with it again.
                EnableOwner(true);
                target.Topmost = false;

                // Handlers are removed only in this modal, native-owner branch.
                target.SourceInitialized -= TargetOnSourceInitialized;
                target.ContentRendered -= TargetOnContentRendered;
                target.Closed -= TargetOnClosed;
            }
        }

        void TargetOnContentRendered(object sender, EventArgs eventArgs)
        {
            if (IsOwnedByNativeWindow && IsModal)
            {
                // Runs after the first render, once ShowDialog has entered its modal loop, so
                // IsModal can tell ShowDialog from Show.
                EnableOwner(false);
                target.Topmost = true;
            }
        }

        void TargetOnSourceInitialized(object sender, EventArgs eventArgs)
        {
            if (IsOwnedByNativeWindow
                && target.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                CenterWindow();
            }
        }
    }
}
