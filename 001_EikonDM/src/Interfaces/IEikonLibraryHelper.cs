/*
 * Declares connect and disconnect calls plus update-need and sign-on state flags.
 */
namespace EikonDM.Interfaces
{
    public interface IEikonLibraryHelper
    {
        void Connect();
        void Disconnect();

        bool NeedUpdate { get; }
        bool IsSignedOn { get; }
    }
}
