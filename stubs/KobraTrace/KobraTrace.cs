// Stand-in for the native kobra.trace library (ITraceManager, ITraceSource) and the std container
// that Logger's fields point at. The native library cannot be had here: these empty types only let
// those fields compile, and Logger writes its entries through System.Diagnostics.Trace instead.
namespace kobra.trace
{
    internal struct ITraceManager
    {
    }

    internal struct ITraceSource
    {
    }
}

namespace std
{
    internal struct bq
    {
    }
}
