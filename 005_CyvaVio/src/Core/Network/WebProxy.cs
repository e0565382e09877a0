using System.Net;

namespace CyvaVio.Core.Network
{
	/// <summary>
	/// Sets up the process-wide default proxy that every WebRequest uses.
	/// </summary>
	public static class WebProxy
	{
		public enum ProxyType
		{
			/// <summary>
			/// The system's proxy settings.
			/// </summary>
			Automatic
		}

		private static string s_user;
		private static string s_password;

		public static void SetProxyCredentials(string user, string password)
		{
			s_user = user;
			s_password = password;
		}

		/// <summary>
		/// The proxy gets the credentials set before; without any, the default credentials.
		/// </summary>
		public static void SetupDefaultProxy(ProxyType type)
		{
			IWebProxy proxy = WebRequest.GetSystemWebProxy();
			proxy.Credentials = s_user == null ? CredentialCache.DefaultCredentials : new NetworkCredential(s_user, s_password);
			WebRequest.DefaultWebProxy = proxy;
		}
	}
}
