using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace QUADARIO.EikonUpdater.Utilities
{
    /// <summary>
    /// Lets a service running as LocalSystem act as the user logged on at the console.
    /// </summary>
    public static class ImpersonationUtils
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Impersonates the console user until disposed. Returns null, so nothing is impersonated,
        /// when there is no console user or the platform has no such session API.
        /// </summary>
        public static IDisposable ImpersonateCurrentUser()
        {
            IntPtr token;
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            try
            {
                return WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
