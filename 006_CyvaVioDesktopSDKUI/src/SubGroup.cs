/*
 * An items control whose items are always their own containers. On load, it records whether it
 * sits at an even or odd position among its parent ItemsControl's items, storing that as
 * AlterIndex 0 or 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyvaVio.Desktop.SDK.UI
{
    public class SubGroup : ItemsControl
    {
        internal static readonly DependencyProperty AlterIndexProperty = DependencyProperty.Register("AlterIndex", typeof(int), typeof(SubGroup), new UIPropertyMetadata(0));

        static SubGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SubGroup), new FrameworkPropertyMetadata(typeof(SubGroup)));
        }

        public SubGroup()
        {
            Loaded += OnLoaded;
        }

        internal int AlterIndex {
            get { return (int)GetValue(AlterIndexProperty); }
            set { SetValue(AlterIndexProperty, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var parent = Parent;
            if (parent is ItemsControl)
            {
                // For example, the fourth item (index 3) gets 1. The value is set once, on Loaded,
                // and only when the logical parent is an ItemsControl.
                AlterIndex = ((ItemsControl)parent).Items.IndexOf(this) % 2;
            }
        }

        /// <summary>
        /// Every item is placed as it is, so no wrapper container is generated.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return true;
        }
    }
}
