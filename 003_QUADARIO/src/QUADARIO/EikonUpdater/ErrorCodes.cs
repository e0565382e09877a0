/*
 * Two sets of integer result codes, one for update checks and one for download checks, with the
 * same numbering: zero is success and one to six each name a distinct failure.
 */
using System.Xml.Serialization;
namespace QUADARIO.EikonUpdater
{
    public class CheckUpdateErrorCode
    {
        public const int Success = 0;
        public const int UnknownException = 1;
        public const int UpdateServerUrlIsEmpty = 2;
        public const int MD5ChecksumFailed = 3;
        public const int CannotReadStream = 4;
        public const int PendingSwitch = 5;
        public const int SHA256ChecksumFailed = 6;
         
    }
    
    /// <summary>
    /// Values match CheckUpdateErrorCode one for one, so a number means the same failure in both.
    /// </summary>
    public class CheckDownloadErrorCode
    {
        public const int Success = 0; 
        public const int UnknownException = 1;
        public const int UpdateServerUrlIsEmpty = 2;
        public const int MD5ChecksumFailed = 3;
        public const int CannotReadStream = 4;
        public const int PendingSwitch = 5;
        public const int SHA256ChecksumFailed = 6;
         
    }
}
