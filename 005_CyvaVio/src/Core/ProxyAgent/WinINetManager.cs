/*
 * Declares an empty public WinINetManager class in the ProxyAgent namespace.
 */
namespace CyvaVio.Core.ProxyAgent
{
	public class WinINetManager
	{
	}
}
