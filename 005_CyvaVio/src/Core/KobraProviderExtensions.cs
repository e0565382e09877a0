/*
 * Try-pattern wrappers for a property provider. They turn any exception thrown by the lookup into
 * a false return with value set to null, so callers can treat a missing key as a boolean outcome.
 */
using System;
using KobraProviderManager;

namespace CyvaVio.Core
{
    public static class KobraProviderExtensions
    {
        public static bool TryGetPropertyValue(this IKobraPropertyProvider provider, string key, out string value)
        {
            try
            {
                value = provider.GetPropertyValue(key);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// The expand flag is passed unchanged to GetPropertyValueEx.
        /// </summary>
        public static bool TryGetPropertyValueEx(this IKobraPropertyProvider provider, bool expand, string key, out string value)
        {
            try
            {
                value = provider.GetPropertyValueEx(expand, key);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }
    }
}
