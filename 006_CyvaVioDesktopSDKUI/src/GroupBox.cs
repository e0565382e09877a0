/*
 * An items control that draws a header, an optional toolbar and footer, and a collapsible body,
 * and sends mouse wheel input to the nested scroll viewer the pointer is over. Items that are not
 * SubGroup instances are each wrapped in a new SubGroup holding only that item. OnApplyTemplate
 * shows the footer area and gives the collapse toggle a view model built around this control.
 * After that, each change of IsCollapsed is copied onto the toggle's IsChecked. Wheel handling
 * runs in the tunneling preview phase, before inner controls see the event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;
using CyvaVio.Desktop.SDK.UI.ViewModel;

namespace CyvaVio.Desktop.SDK.UI
{
    [TemplatePart(Name = "PART_Footer", Type = typeof(Panel))]
    public class GroupBox : ItemsControl
	{
		/// <summary>
		/// Header, IsCollapsible, IsCollapsed and Footer bind two-way by default, so a binding with
		/// no explicit mode writes changes back to its source.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(GroupBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty ToolbarContentProperty = DependencyProperty.Register("ToolbarContent", typeof(Panel), typeof(GroupBox));
		public static readonly DependencyProperty IsCollapsibleProperty = DependencyProperty.Register("IsCollapsible", typeof(bool), typeof(GroupBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(GroupBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCollapsedChanged));
        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register("Footer", typeof(Panel), typeof(GroupBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        /// <summary>
        /// Defines whether content will be scrolable or not.
        /// By default it's True
        /// </summary>
        public static readonly DependencyProperty IsScrollableProperty = DependencyProperty.Register("IsScrollable", typeof(bool), typeof(GroupBox), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a boolean value indicating if this content is scrollable with a scrollable host.
        /// </summary>
        public bool IsScrollable
        {
            get { return (bool)GetValue(IsScrollableProperty); }
            set { SetValue(IsScrollableProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsCollapsible
        {
            get { return (bool)GetValue(IsCollapsibleProperty); }
            set { SetValue(IsCollapsibleProperty, value); }
        }

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        public Panel ToolbarContent
        {
            get { return (Panel)GetValue(ToolbarContentProperty); }
            set { SetValue(ToolbarContentProperty, value); }
        }

        public Panel Footer
        {
            get { return (Panel)GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        /// <summary>
        /// SetCurrentValue changes the effective value without replacing a binding or style setter
        /// on IsCollapsed, unlike assigning the property.
        /// </summary>
        public void SetIsCollapsedCurrentValue(bool value)
        {
            SetCurrentValue(IsCollapsedProperty, value);
        }

        static GroupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupBox), new FrameworkPropertyMetadata(typeof(GroupBox)));
        }

        /// <summary>
        /// Walks the visual tree depth-first and returns every ScrollViewer below the parent,
        /// nested ones included; a parent with no visual children yields an empty list.
        /// </summary>
        private static IEnumerable<ScrollViewer> GetChildScrollViewers(DependencyObject parent)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            var children = Enumerable.Range(0, count).Select(i => VisualTreeHelper.GetChild(parent, i)).ToList();

            var matches = new List<ScrollViewer>();
            // Each level adds its own direct matches before recursing into them, which places
            // every ancestor viewer ahead of its descendants.
            matches.AddRange(children.OfType<ScrollViewer>());
            matches.AddRange(children.SelectMany(GetChildScrollViewers));

            return matches;
        }

        /// <summary>
        /// A positive delta asks to scroll up, which needs an offset above 0. Downward, the limit
        /// is ExtentHeight minus ViewportHeight: with an extent of 500 and a viewport of 200,
        /// scrolling down is possible while the offset is under 300.
        /// </summary>
        private static bool CanScroll(ScrollViewer scrollViewer, double delta)
        {
            if (scrollViewer == null)
            {
                return false;
            }

            if (delta > 0)
            {
                return scrollViewer.VerticalOffset > 0;
            }

            return scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
        }

        /// <summary>
        /// Moves by a single line per call whatever the size of delta, and reports whether it
        /// moved; a null viewer or one already at the edge gives false.
        /// </summary>
        private static bool TryVerticalScroll(ScrollViewer scrollViewer, double delta)
        {
            bool scrolled = false;

            if (scrollViewer != null)
            {
                if (delta > 0)
                {
                    bool canScrollUp = scrollViewer.VerticalOffset > 0;
                    if (canScrollUp)
                    {
                        scrollViewer.LineUp();
                        scrolled = true;
                    }
                }
                else
                {
                    bool canScrollDown = scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
                    if (canScrollDown)
                    {
                        scrollViewer.LineDown();
                        scrolled = true;
                    }
                }
            }

            return scrolled;
        }

        /// <summary>
        /// While IsScrollable, a wheel turn moves the innermost scroll viewer under the mouse that
        /// can still move that way; when none can, the event is left unhandled.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            // Returns early when scrolling is turned off or an earlier handler already consumed
            // the event.
            if (!IsScrollable || e.Handled)
            {
                return;
            }

            // Nested viewers come after their ancestors in the list, so the last match is the innermost.
            var scrollViewer = GetChildScrollViewers(this).LastOrDefault(v => v.IsMouseOver && CanScroll(v, e.Delta));
            // Handling the preview event also marks the paired bubbling wheel event as handled, so
            // the inner viewer does not scroll a second time. When no viewer qualifies,
            // scrollViewer is null, Handled stays false and outer hosts can take the event.
            e.Handled = TryVerticalScroll(scrollViewer, e.Delta);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The footer container is made visible only when the template has a PART_Footer and a
            // Footer panel is already set at the time the template is applied.
            var footer = this.GetTemplateChild("PART_Footer") as FrameworkElement;
            if (footer != null && Footer != null)
            {
                FrameworkElement container = (FrameworkElement)Template.FindName("uxFooterContainer", this);
                container.Visibility = Visibility.Visible;
            }

            // The collapse toggle is looked up by name, and a template without it gets no view
            // model.
            var button = GetTemplateChild("uxCollapseButton") as ToggleButtonExt;
            if (button != null)
            {
                button.DataContext = new GroupBoxCollapseButtonViewModel(this);
            }
        }

        /// <summary>
        /// WPF calls this only for items that IsItemItsOwnContainerOverride rejects, meaning items
        /// that are not SubGroup instances.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SubGroup();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SubGroup;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // A plain item becomes the single item of its SubGroup container, while a SubGroup
            // item is its own container and keeps its own items.
            if (!(item is SubGroup))
            {
                ((SubGroup)element).ItemsSource = new List<object> { item };
            }
        }

        /// <summary>
        /// Keeps the toggle in step when IsCollapsed changes from code or a binding; before the
        /// template is applied, no toggle is found and nothing happens.
        /// </summary>
        private static void OnIsCollapsedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var groupBox = (GroupBox)obj;
            var button = groupBox.GetTemplateChild("uxCollapseButton") as ToggleButtonExt;

            if (button != null)
            {
                button.IsChecked = groupBox.IsCollapsed;
            }
        }
    }
}
