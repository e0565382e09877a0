using Microsoft.Win32;

namespace CyvaVio.Core.Network
{
	public partial class DefaultProxySettings
	{
		/// <summary>
		/// The proxy credentials the earlier desktop (FDM 6) stored, as the values ProxyUser and
		/// ProxyPassword of this key.
		/// </summary>
		private const string Fdm6Key = @"HKEY_CURRENT_USER\Software\Minerex Calleria\FDM6";

		/// <summary>
		/// Leaves both null when no credentials are stored.
		/// </summary>
		private static void GetCredentialsFromFDM6(ref string user, ref string password)
		{
			user = Registry.GetValue(Fdm6Key, "ProxyUser", null) as string;
			password = Registry.GetValue(Fdm6Key, "ProxyPassword", null) as string;
		}
	}
}
