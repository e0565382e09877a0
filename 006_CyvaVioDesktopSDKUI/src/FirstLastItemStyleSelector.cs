/*
 * Gives the last generated item of an ItemsControl the resource style "LastItemStyle" and leaves
 * every other item to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyvaVio.Desktop.SDK.UI
{
    internal class FirstLastItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            // A container this control did not generate yields -1 here.
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);

            if (index == itemsControl.Items.Count - 1)
            {
                // FindResource searches upward from the ItemsControl and throws if no resource has
                // this key.
                return (Style)itemsControl.FindResource("LastItemStyle");
            }
            else
            {
                return base.SelectStyle(item, container);
            }
        }
    }
}
