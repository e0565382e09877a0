/*
 * Exposes five user-interface strings from the embedded Resources resource set. Each property
 * looks up its name again on every read, in the current thread's UI culture, so a culture change
 * shows on the next read.
 */
using System.Globalization;
using System.Resources;

namespace CyvaVio.Desktop.SDK.UI.Properties
{
    /// <summary>
    /// The strings of Resources.resx, in the current UI culture.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name must match the embedded resource's manifest name, or lookups throw
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager("CyvaVio.Desktop.SDK.UI.Properties.Resources", typeof(Resources).Assembly);

        internal static string Close { get { return GetString("Close"); } }
        internal static string Maximize { get { return GetString("Maximize"); } }
        internal static string Minimize { get { return GetString("Minimize"); } }
        internal static string Restore { get { return GetString("Restore"); } }
        internal static string Ungroup { get { return GetString("Ungroup"); } }

        /// <summary>
        /// ResourceManager returns null for a name the resource set does not contain.
        /// </summary>
        private static string GetString(string name)
        {
            return _resourceManager.GetString(name, CultureInfo.CurrentUICulture);
        }
    }
}
