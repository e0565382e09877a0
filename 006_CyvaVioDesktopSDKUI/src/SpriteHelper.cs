/*
 * Builds, once per process, the shared images for title-bar and small control buttons. The static
 * constructor creates ButtonSprite objects from embedded image names, then cuts fixed 16-by-16
 * cells out of one embedded strip image into frozen ImageBrush properties. GetSubBitmap copies a
 * rectangle into a new bitmap, BrushFromBitmap turns a GDI+ bitmap into a WPF brush, and
 * BrushFromSprite chains the two over the strip.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyvaVio.Desktop.SDK.UI.Tools;

namespace CyvaVio.Desktop.SDK.UI
{
    internal static class SpriteHelper
    {
        /// <summary>
        /// Runs once, before the first use of any member; if the strip resource cannot be loaded
        /// the Bitmap constructor throws, and every later access to this class then fails with
        /// TypeInitializationException.
        /// </summary>
        static SpriteHelper()
        {
            WindowMinimizeSprite = new ButtonSprite("window_min.png");
            WindowMaximizeSprite = new ButtonSprite("window_max.png");
            WindowCloseSprite = new ButtonSprite("window_close.png");
            WindowRestoreSprite = new ButtonSprite("window_restore.png");
            WindowUngroupSprite = new ButtonSprite("window_ungroup.png");
            SearchSprite = new ButtonSprite("search_sprite.png");
            RefreshSprite = new ButtonSprite("refresh_sprite.png");
            UpArrowSprite = new ButtonSprite("numUp_sprite.png", 3, 4, 9, 6);
            DownArrowSprite = new ButtonSprite("numDown_sprite.png", 3, 4, 9, 6);
            TreeRightArrowSprite = new ButtonSprite("treeRight_sprite.png");
            TreeDownArrowSprite = new ButtonSprite("treeDown_sprite.png");
            TreeUpArrowSprite = new ButtonSprite("treeUp_sprite.png");
            // The strip has one column per button and one row per state: x is 0 for minimize, 21
            // for maximize, 42 for close and 59 for restore, and y is 0, 16 and 32 for default,
            // mouse-over and pressed. All cells are cut inside this block, while the resource
            // stream is still open.
            using (var stream = System.Reflection.Assembly.GetAssembly(typeof(SpriteHelper)).GetManifestResourceStream("CyvaVio.Desktop.SDK.UI.Images.Window_Control_Sprite.png"))
            {
                _sprite = new Bitmap(stream);
                // DefaultButtonBrush is the only brush this constructor leaves null.
                DefaultButtonBrush = null;
                MinimizeButtonDefaultBrush = BrushFromSprite(new System.Drawing.Rectangle(0, 0, 16, 16));
                MinimizeButtonMouseOverBrush = BrushFromSprite(new System.Drawing.Rectangle(0, 16, 16, 16));
                MinimizeButtonPressedBrush = BrushFromSprite(new System.Drawing.Rectangle(0, 32, 16, 16));

                MaximizeButtonDefaultBrush = BrushFromSprite(new System.Drawing.Rectangle(21, 0, 16, 16));
                // Example: the maximize mouse-over cell is the rectangle at (21,16) of size 16x16,
                // so it copies strip pixels x 21 to 36 and y 16 to 31.
                MaximizeButtonMouseOverBrush = BrushFromSprite(new System.Drawing.Rectangle(21, 16, 16, 16));
                MaximizeButtonPressedBrush = BrushFromSprite(new System.Drawing.Rectangle(21, 32, 16, 16));

                RestoreButtonDefaultBrush = BrushFromSprite(new System.Drawing.Rectangle(59, 0, 16, 16));
                RestoreButtonMouseOverBrush = BrushFromSprite(new System.Drawing.Rectangle(59, 16, 16, 16));
                RestoreButtonPressedBrush = BrushFromSprite(new System.Drawing.Rectangle(59, 32, 16, 16));

                CloseButtonDefaultBrush = BrushFromSprite(new System.Drawing.Rectangle(42, 0, 16, 16));
                CloseButtonMouseOverBrush = BrushFromSprite(new System.Drawing.Rectangle(42, 16, 16, 16));
                CloseButtonPressedBrush = BrushFromSprite(new System.Drawing.Rectangle(42, 32, 16, 16));

            }
        }

        /// <summary>
        /// The whole strip, kept for the life of the process; only BrushFromSprite reads it.
        /// </summary>
        private static readonly System.Drawing.Bitmap _sprite;
        /// <summary>
        /// The brush properties have public setters, so callers can replace any of them after the
        /// constructor has filled them.
        /// </summary>
        public static ImageBrush DefaultButtonBrush { get; set; }
        public static ImageBrush MinimizeButtonDefaultBrush { get; set; }
        public static ImageBrush MinimizeButtonMouseOverBrush { get; set; }
        public static ImageBrush MinimizeButtonPressedBrush { get; set; }
        public static ImageBrush MaximizeButtonDefaultBrush { get; set; }
        public static ImageBrush MaximizeButtonMouseOverBrush { get; set; }
        public static ImageBrush MaximizeButtonPressedBrush { get; set; }
        public static ImageBrush RestoreButtonDefaultBrush { get; set; }
        public static ImageBrush RestoreButtonMouseOverBrush { get; set; }
        public static ImageBrush RestoreButtonPressedBrush { get; set; }
        public static ImageBrush CloseButtonDefaultBrush { get; set; }
        public static ImageBrush CloseButtonMouseOverBrush { get; set; }
        public static ImageBrush CloseButtonPressedBrush { get; set; }

        public static ButtonSprite WindowMinimizeSprite { get; private set; }
        public static ButtonSprite WindowMaximizeSprite { get; private set; }
        public static ButtonSprite WindowCloseSprite { get; private set; }
        public static ButtonSprite WindowRestoreSprite { get; private set; }
        public static ButtonSprite WindowUngroupSprite { get; private set; }
        public static ButtonSprite SearchSprite { get; private set; }
        public static ButtonSprite RefreshSprite { get; private set; }
        public static ButtonSprite UpArrowSprite { get; private set; }
        public static ButtonSprite DownArrowSprite { get; private set; }
        /// <summary>
        /// Unlike the sprites above, the three tree-arrow sprites can be replaced from outside.
        /// </summary>
        public static ButtonSprite TreeRightArrowSprite { get; set; }
        public static ButtonSprite TreeDownArrowSprite { get; set; }
        public static ButtonSprite TreeUpArrowSprite { get; set; }

        /// <summary>
        /// Returns a new bitmap that the caller owns and must dispose. The destination rectangle
        /// equals the new bitmap's own size, so pixels are copied at one-to-one scale; a crop of
        /// zero width or height makes the Bitmap constructor throw.
        /// </summary>
        public static Bitmap GetSubBitmap(Bitmap source, System.Drawing.Rectangle cropRect)
        {
            var dest = new Bitmap(cropRect.Width, cropRect.Height);
            using (var graphics = Graphics.FromImage(dest))
            {
                graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), cropRect,
                                   GraphicsUnit.Pixel);
            }
            return dest;
        }

        public static ImageBrush BrushFromBitmap(Bitmap bitmap)
        {
            // GetHbitmap makes a GDI copy that WPF reads from; the BitmapSource depends on neither
            // the managed Bitmap nor that copy once it is created, so the copy is deleted.
            var hBitmap = bitmap.GetHbitmap();
            var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            NativeWindowHelper.DeleteObject(hBitmap);
            var brush = new ImageBrush(bitmapSource);
            // Freezing makes the brush read-only, so one instance can be shared by every control
            // and used from any thread.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The temporary cropped bitmap is disposed as soon as the brush exists.
        /// </summary>
        public static ImageBrush BrushFromSprite(System.Drawing.Rectangle rect)
        {
            using (var bitmap = GetSubBitmap(_sprite, rect))
            {
                return BrushFromBitmap(bitmap);
            }
        }
    }
}
