/*
 * Shows text through a template TextBlock and fades out its right edge with an opacity mask when
 * the text is wider than the control. OnApplyTemplate finds the part named "textBlock" and listens
 * to size changes of both the control and that part. Each change recomputes Bounds, the control's
 * screen location and size. When the width changed, it also sets IsClipped and either builds a
 * left-to-right gradient mask or removes the mask. IsClipped and Bounds have private setters, so
 * only this handler updates them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyvaVio.Desktop.SDK.UI
{
    public class FadeTextBlock : Control
    {
        #region DependencyProperty Declaration
        /// <summary>
        /// True by default. When false, IsClipped is still reported but no fade mask is applied.
        /// </summary>
        public static readonly DependencyProperty FadeWhenClippedProperty =
           DependencyProperty.Register("FadeWhenClipped", typeof(bool), typeof(FadeTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsClippedProperty =
            DependencyProperty.Register("IsClipped", typeof(bool), typeof(FadeTextBlock), new PropertyMetadata(false));

        public static readonly DependencyProperty BoundsProperty =
           DependencyProperty.Register("Bounds", typeof(Rect), typeof(FadeTextBlock), new PropertyMetadata(Rect.Empty));

        /// <summary>
        /// Width of the fade in device-independent units. It defaults to 16 and is turned into a
        /// fraction of the control width when the mask is built.
        /// </summary>
        public static readonly DependencyProperty FadeWidthProperty =
            DependencyProperty.Register("FadeWidth", typeof(double), typeof(FadeTextBlock), new PropertyMetadata(16d));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FadeTextBlock), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(FadeTextBlock), new PropertyMetadata(TextTrimming.None));

        #endregion

        #region Private Members
        /// <summary>
        /// The template part named "textBlock"; it stays null if the template has no TextBlock of
        /// that name, and then no size handling is wired.
        /// </summary>
        private TextBlock _textBlock;
        #endregion

        #region Static Constructor
        static FadeTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FadeTextBlock), new FrameworkPropertyMetadata(typeof(FadeTextBlock)));
        }
        #endregion

        #region Properties
        public bool FadeWhenClipped
        {
            get { return (bool)GetValue(FadeWhenClippedProperty); }
            set { SetValue(FadeWhenClippedProperty, value); }
        }

        public bool IsClipped
        {
            get { return (bool)GetValue(IsClippedProperty); }
            private set { SetValue(IsClippedProperty, value); }
        }

        public Rect Bounds
        {
            get { return (Rect)GetValue(BoundsProperty); }
            private set { SetValue(BoundsProperty, value); }
        }

        public double FadeWidth
        {
            get { return (double)GetValue(FadeWidthProperty); }
            set { SetValue(FadeWidthProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }
        #endregion

        #region override Method
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part is looked up by name and type, so a template without a TextBlock called
            // "textBlock" leaves the fade feature inactive.
            _textBlock = GetTemplateChild("textBlock") as TextBlock;

            if (_textBlock != null)
            {
                // Both sources are watched because the control can be resized while the text keeps
                // its width, or the text can change while the control keeps its size.
                SizeChanged += FadeTextBlock_SizeChanged;
                _textBlock.SizeChanged += FadeTextBlock_SizeChanged;
            }
        }
        #endregion

        #region Private Methods
        private void FadeTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // PointToScreen gives device pixels for the control's top-left corner, which are
                // passed through PixelsToDips before being stored in Bounds.
                var p = PointToScreen(new Point(0, 0));
                Point location = this.PixelsToDips(p);
                Bounds = new Rect(location, new Size(ActualWidth, ActualHeight));

                // Height-only changes update Bounds but leave IsClipped and the mask as they were.
                if (e.WidthChanged)
                {
                    // The one-unit margin keeps rounding from counting as clipping. For example,
                    // text 200.6 wide in a 200-wide control is not clipped, but text 201.5 wide
                    // is.
                    if (_textBlock.ActualWidth > Bounds.Width + 1)
                    {
                        IsClipped = true;

                        if (FadeWhenClipped)
                        {
                            // The mask rectangle is exactly the control's size. With Stretch.None
                            // and left alignment it covers the text only from its left edge across
                            // the visible width.
                            var rectangle = new Rectangle
                            {
                                Width = Bounds.Width,
                                Height = Bounds.Height
                            };

                            // Converts the fade width into a gradient offset. For example,
                            // FadeWidth 16 and width 200 give 0.99 - 0.08 = 0.91, so the text is
                            // fully opaque up to 91% of the width and fades to transparent at the
                            // right edge.
                            var stop = 0.99 - (FadeWidth / Bounds.Width);

                            var brush = new LinearGradientBrush();
                            brush.StartPoint = new Point(0, 0);
                            brush.EndPoint = new Point(1, 0);
                            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 0, 0), 0));
                            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 0, 0), stop));
                            // Only the alpha of the stop colors matters in an opacity mask; black
                            // at 255 keeps text visible and black at 0 hides it.
                            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 1));

                            rectangle.Fill = brush;

                            var visualBrush = new VisualBrush(rectangle);
                            visualBrush.AlignmentX = AlignmentX.Left;
                            visualBrush.AlignmentY = AlignmentY.Center;
                            visualBrush.Stretch = Stretch.None;
                            _textBlock.OpacityMask = visualBrush;
                        }
                    }
                    else
                    {
                        IsClipped = false;
                        // Clearing the mask restores full opacity as soon as the text fits again.
                        _textBlock.OpacityMask = null;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
