/*
 * Merges the assembly's NovaSkin resource dictionary into an element's own resources so its keys
 * resolve from that element downward.
 */
namespace System.Windows
{
    internal static class FrameworkElementExtensions
    {
        private const string NovaSkinUri =
            "CyvaVio.Desktop.SDK.UI;component/Resources/NovaSkin.xaml";

        internal static void MergeNovaSkinResource(this FrameworkElement target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var resourceURI = new Uri(FrameworkElementExtensions.NovaSkinUri, UriKind.Relative);
            // The relative pack path is resolved against the application; the "as" cast gives null
            // if the loaded root is not a ResourceDictionary.
            var skinResource = Application.LoadComponent(resourceURI) as ResourceDictionary;
            // Each call adds another merged copy of the dictionary.
            target.Resources.MergedDictionaries.Add(skinResource);
        }
    }
}
