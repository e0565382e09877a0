using System;
using System.Linq;
using System.Management;

namespace QUADARIO.SystemTest.Utils
{
    public static class WMIQuery
    {
        /// <summary>
        /// One value per returned instance; instances without the property are left out.
        /// </summary>
        public static string[] GetWMIStringValues(string wql, string property)
        {
            using (var searcher = new ManagementObjectSearcher(wql))
            {
                return searcher.Get().Cast<ManagementBaseObject>()
                    .Where(item => item[property] != null)
                    .Select(item => item[property].ToString())
                    .ToArray();
            }
        }

        /// <summary>
        /// The value of the first instance; throws when there is none.
        /// </summary>
        public static string GetWMIStringValue(string wql, string property)
        {
            return GetWMIStringValues(wql, property).First();
        }

        /// <summary>
        /// Null when the query gives no answer.
        /// </summary>
        public static bool? IsMicrosoftKbInstalled(string hotFixId)
        {
            try
            {
                return GetWMIStringValues("SELECT HotFixID FROM Win32_QuickFixEngineering WHERE HotFixID = '" + hotFixId + "'", "HotFixID").Any();
            }
            catch (Exception ex)
            {
                Logger.Trace(string.Format("WMIQuery.IsMicrosoftKbInstalled({0}) failed: {1}", hotFixId, ex.Message));
                return null;
            }
        }
    }
}
