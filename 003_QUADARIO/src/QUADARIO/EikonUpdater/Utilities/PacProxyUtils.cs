using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace QUADARIO.EikonUpdater.Utilities
{
    /// <summary>
    /// Proxy auto-configuration (PAC): the user's configured script and the proxy a script gives
    /// for a URL, through WinHTTP.
    /// </summary>
    public static class PacProxyUtils
    {
        private const string InternetSettingsKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        private const int WINHTTP_AUTOPROXY_CONFIG_URL = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_AUTOPROXY_OPTIONS
        {
            public int dwFlags;
            public int dwAutoDetectFlags;
            public string lpszAutoConfigUrl;
            public IntPtr lpvReserved;
            public int dwReserved;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAutoLogonIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINHTTP_PROXY_INFO
        {
            public int dwAccessType;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr WinHttpOpen(string userAgent, int accessType, string proxyName, string proxyBypass, int flags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpGetProxyForUrl(IntPtr session, string url, ref WINHTTP_AUTOPROXY_OPTIONS options, out WINHTTP_PROXY_INFO proxyInfo);

        [DllImport("winhttp.dll")]
        private static extern bool WinHttpCloseHandle(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr mem);

        /// <summary>
        /// The proxy that the PAC script at pacUrl gives for url; empty when it says DIRECT or the
        /// script cannot be run.
        /// </summary>
        public static string GetProxyFromPac(string url, string pacUrl)
        {
            IntPtr session = IntPtr.Zero;
            try
            {
                session = WinHttpOpen("EikonUpdater", WINHTTP_ACCESS_TYPE_NO_PROXY, null, null, 0);
                var options = new WINHTTP_AUTOPROXY_OPTIONS
                {
                    dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL,
                    lpszAutoConfigUrl = pacUrl,
                    fAutoLogonIfChallenged = true
                };
                WINHTTP_PROXY_INFO info;
                if (!WinHttpGetProxyForUrl(session, url, ref options, out info))
                {
                    return string.Empty;
                }
                string proxy = Marshal.PtrToStringUni(info.lpszProxy) ?? string.Empty;
                GlobalFree(info.lpszProxy);
                GlobalFree(info.lpszProxyBypass);
                // A list of proxies may come back; the first is the one to use.
                return proxy.Split(';')[0].Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (session != IntPtr.Zero)
                {
                    WinHttpCloseHandle(session);
                }
            }
        }

        /// <summary>
        /// The auto-configuration script URL set in the user's Internet settings, empty if none.
        /// </summary>
        public static string GetIEAutoConfigURL()
        {
            return Registry.GetValue(InternetSettingsKey, "AutoConfigURL", null) as string ?? string.Empty;
        }
    }
}
