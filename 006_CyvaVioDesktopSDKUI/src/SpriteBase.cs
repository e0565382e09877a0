using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyvaVio.Desktop.SDK.UI.Tools;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Implements the basic rendering of images that is retrieved from the specific resource.
	/// </summary>
	public abstract class SpriteBase
	{
		/// <summary>
		/// Prefix of embedded resource names; a name passed without it gets it added.
		/// </summary>
		private const string _imagePath = "CyvaVio.Desktop.SDK.UI.Images.";

		/// <summary>
		/// Initializes a new instance of the <see cref="SpriteBase"/> class.
		/// </summary>
		/// <param name="image">The relative path of the image.</param>
		protected SpriteBase( string image )
		{
			if( !image.StartsWith( _imagePath ) )
			{
				image = _imagePath + image;
			}

			// A wrong resource name gives a null stream, and the Bitmap constructor then throws.
			var stream = System.Reflection.Assembly.GetAssembly( typeof( SpriteBase ) ).GetManifestResourceStream( image );
			// The stream is left open; GDI+ needs the stream to stay readable for the lifetime of
			// a bitmap made from it.
			Sprite = new Bitmap( stream );
		}

		/// <summary>
		/// Gets the bitmap of the specific sprite.
		/// </summary>
		protected Bitmap Sprite { get; private set; }

		/// <summary>
		/// Extracts the part of the source image for display.
		/// </summary>
		/// <param name="source">The source image.</param>
		/// <param name="cropRect">The dimension of the bitmap to crop.</param>
		/// <returns>Cropped image.</returns>
		protected Bitmap GetSubBitmap( Bitmap source, System.Drawing.Rectangle cropRect )
		{
			// Copies cropRect at pixel scale to a new bitmap of the same size, so coordinates map
			// one to one.
			var dest = new Bitmap( cropRect.Width, cropRect.Height );
			using( var graphics = Graphics.FromImage( dest ) )
			{
				graphics.DrawImage( source, new System.Drawing.Rectangle( 0, 0, dest.Width, dest.Height ), cropRect,
				                   GraphicsUnit.Pixel );
			}
			return dest;
		}

		/// <summary>
		/// Creates a image of the ImageBrush from the source bitmap.
		/// </summary>
		/// <param name="bitmap">The source bitmap.</param>
		/// <returns>The ImageBrush object.</returns>
		private ImageBrush BrushFromBitmap( Bitmap bitmap )
		{
			var hBitmap = bitmap.GetHbitmap();
			var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap( hBitmap,
			                                                         IntPtr.Zero,
			                                                         Int32Rect.Empty,
			                                                         BitmapSizeOptions.FromEmptyOptions() );
			NativeWindowHelper.DeleteObject( hBitmap );
			var brush = new ImageBrush( bitmapSource );
			brush.Freeze();
			return brush;
		}

		/// <summary>
		/// Creates a image of the BitmapSource from the source bitmap.
		/// </summary>
		/// <param name="bitmap">The source bitmap.</param>
		/// <returns>The BitmapSource object.</returns>
		protected BitmapSource BitmapSourceFromBitmap( Bitmap bitmap )
		{
			var hBitmap = bitmap.GetHbitmap();
			var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap( hBitmap,
			                                                         IntPtr.Zero,
			                                                         Int32Rect.Empty,
			                                                         BitmapSizeOptions.FromEmptyOptions() );
			NativeWindowHelper.DeleteObject( hBitmap );
			// Freezing lets the image be shared across elements and threads.
			bitmapSource.Freeze();
			return bitmapSource;
		}

		/// <summary>
		/// Creates the ImageBrush of the specific rectangle area in the sprite.
		/// </summary>
		/// <param name="rect">The cutting rectangle of the sprite.</param>
		/// <returns>An ImageBrush object.</returns>
		protected ImageBrush BrushFromSprite( System.Drawing.Rectangle rect )
		{
			// The cropped bitmap is disposed once the brush is made; the brush holds its own copy of the pixels.
			using( var bitmap = GetSubBitmap( this.Sprite, rect ) )
			{
				return BrushFromBitmap( bitmap );
			}
		}
	}
}
