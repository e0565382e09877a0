/*
 * Declares three operations that return integer codes: run, connect to the platform, and
 * disconnect from it.
 */
namespace EikonDM.Interfaces
{
    public interface IRDMC
    {
        int Execute();
        int ConnectToPlatform();
        int DisconnectFromPlatform();
    }
}
