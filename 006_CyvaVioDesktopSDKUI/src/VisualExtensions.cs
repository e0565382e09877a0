/*
 * Converts device pixels to device-independent units, dividing by the DPI scale of the visual's
 * presentation source.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace CyvaVio.Desktop.SDK.UI
{
    public static class VisualExtensions
    {
        private static Matrix GetTransformToDevice(this Visual visual)
        {
            var source = PresentationSource.FromVisual(visual);
            if (source != null)
            {
                return source.CompositionTarget.TransformToDevice;
            }
            // When the visual is not yet shown in any source, a temporary window source is created
            // and disposed just to read the system transform.
            using (var tempSource = new HwndSource(new HwndSourceParameters()))
            {
                return tempSource.CompositionTarget.TransformToDevice;
            }
        }

        public static Point PixelsToDips(this Visual visual, Point pt)
        {
            var matrix = visual.GetTransformToDevice();
            // At 144 DPI M11 and M22 are 1.5, so 150 pixels become 100 DIPs.
            return new Point(pt.X / matrix.M11, pt.Y / matrix.M22);
        }
    }
}
