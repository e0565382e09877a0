/*
 * Declares an empty public Tls class in the Ssl namespace.
 */
namespace CyvaVio.Core.Ssl
{
	public class Tls
	{
	}
}
