/*
 * Declares an empty public InitTerm class in the CyvaVio.Core namespace.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using CyvaVio.Core.Logs;
using CyvaVio.Core.Network;
using CyvaVio.Core.ProxyAgent;
using CyvaVio.Core.Ssl;

namespace CyvaVio.Core
{
	public class InitTerm
	{
	}
}
