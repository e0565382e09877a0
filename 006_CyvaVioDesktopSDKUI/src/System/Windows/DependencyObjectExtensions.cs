/*
 * Adds an extension reporting whether a dependency object is shown in a designer, throwing for a
 * null target.
 */
using System.ComponentModel;

namespace System.Windows
{
    public static class DependencyObjectExtensions
    {
        public static bool IsInDesignMode(this DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return DesignerProperties.GetIsInDesignMode(target);
        }
    }
}
