using Microsoft.Win32;

namespace QUADARIO.EikonUpdater.Utilities
{
    /// <summary>
    /// The local proxy agent, configured by one registry value: the address of the agent under
    /// HKEY_CURRENT_USER\Software\Minerex Calleria\Eikon Data, value ProxyAgentUri. No value means
    /// the agent is not used.
    /// </summary>
    public static class ProxyAgentUtils
    {
        private const string SettingsKey = @"HKEY_CURRENT_USER\Software\Minerex Calleria\Eikon Data";
        private const string ProxyAgentUriValue = "ProxyAgentUri";

        public static bool IsProxyAgentEnabled
        {
            get { return !string.IsNullOrEmpty(ProxyAgentUri); }
        }

        public static string ProxyAgentUri
        {
            get { return Registry.GetValue(SettingsKey, ProxyAgentUriValue, null) as string; }
        }
    }
}
