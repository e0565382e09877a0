/*
 * Cuts five equal-size button-state images out of one sprite image, stacked at a fixed 15-pixel
 * vertical step below the given origin: normal, mouse-over, pressed, selected and disabled.
 */
using System.Windows.Media.Imaging;
using System.Drawing;

namespace CyvaVio.Desktop.SDK.UI
{
    public class ButtonSprite : SpriteBase
    {
        /// <summary>
        /// The default cell is 15 by 15 at the sprite's top-left corner.
        /// </summary>
        public ButtonSprite(string image) : this(image, 0, 0, 15, 15) {}
        public ButtonSprite(string image, int x, int y, int width, int height) : base(image)
        {
            // The step is always 15 pixels, whatever the height, so with y = 10 the five states
            // are read from rows 10, 25, 40, 55 and 70.
            Normal = BitmapSourceFromBitmap(GetSubBitmap(Sprite, new Rectangle(x, y, width, height)));
            MouseOver = BitmapSourceFromBitmap(GetSubBitmap(Sprite, new Rectangle(x, y+15, width, height)));
            Pressed = BitmapSourceFromBitmap(GetSubBitmap(Sprite, new Rectangle(x, y+30, width, height)));
            Selected = BitmapSourceFromBitmap(GetSubBitmap(Sprite, new Rectangle(x, y+45, width, height)));
            Disabled = BitmapSourceFromBitmap(GetSubBitmap(Sprite, new Rectangle(x, y+60, width, height)));
        }

        public BitmapSource Normal { get; set; }
        public BitmapSource MouseOver { get; set; }
        public BitmapSource Pressed { get; set; }
        public BitmapSource Selected { get; set; }
        public BitmapSource Disabled { get; set; }
    }
}
