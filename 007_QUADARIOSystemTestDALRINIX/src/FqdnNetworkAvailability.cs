/*
 * Network an FQDN is reachable from; All sets all 16 low bits.
 */
using System;

namespace QUADARIO.SystemTest.DALRINIX
{
    [Flags]
    public enum FqdnNetworkAvailability
    {
        Unknown = 0,
        Internet = 1,
        DeliveryDirect = 2,
        All = UInt16.MaxValue
    }
}
