/*
 * Init passes credentials from GetCredentialsFromFDM6 to WebProxy, then selects automatic proxy
 * detection; Terminate does nothing.
 */
using System.Runtime.InteropServices;

namespace CyvaVio.Core.Network
{
	public partial class DefaultProxySettings
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Init()
		{
			// Null starting values stay null if the call assigns nothing.
			string user = null;
			string password = null;
			GetCredentialsFromFDM6(ref user, ref password);
			WebProxy.SetProxyCredentials(user, password);
			WebProxy.SetupDefaultProxy(WebProxy.ProxyType.Automatic);
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Terminate()
		{
			return true;
		}
	}
}
