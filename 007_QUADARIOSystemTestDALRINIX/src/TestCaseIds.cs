/*
 * String ids by which the DALRINIX tests and their help entries are looked up; a test class reads
 * one of these into its test id, and DalrinixPhysicalMemory also copies its id into the help id.
 * The values are compared as plain strings, so renaming a value breaks the match with whatever
 * stores or looks up that id.
 */
namespace QUADARIO.SystemTest.DALRINIX
{
    public class TestCaseIds
    {
        #region Constants
        // Constants defined in the order as in the xml file

        public const string CpuDescription             = "Dalrinix.CpuDescription";
        public const string CpuType                    = "Dalrinix.CpuType";
        public const string DisplayColorDepth          = "Dalrinix.PC.ColorDepth";
        /// <summary>
        /// Unlike its neighbours this is a static field, not a const, so it can be reassigned at
        /// run time and cannot be used where a compile-time constant is needed, such as a switch
        /// case label.
        /// </summary>
        public static string DnsIpAddresses            = "Dalrinix.Network.DnsIps";
        public const string NetworkConnection          = "Dalrinix.Network.Connection";
        public const string PcManufacturer             = "Dalrinix.PC.Manufacturer";
        public const string PcModel                    = "Dalrinix.PC.Model";
        public const string ScreenResolution           = "Dalrinix.PC.ScreenRes";
        public const string SupportedOs                = "Dalrinix.OS";
        public const string UserPreferredLanguage      = "Dalrinix.OS.UserLanguage";
        /// <summary>
        /// The member name is spelled WritePrivilge while its value spells WritePrivilege, so code
        /// must refer to the name as written.
        /// </summary>
        public const string WritePrivilge              = "Dalrinix.WritePrivilege";

        public const string PrivateBandwidthDownload   = "Dalrinix.PrivateBandwidthDownload";
        public const string PrivateBandwidthUpload     = "Dalrinix.PrivateBandwidthUpload";
        public const string PrivateLatency             = "Dalrinix.PrivateLatency";

        public const string InternetBandwidthDownload  = "Dalrinix.InternetBandwidthDownload";
        public const string InternetBandwidthUpload    = "Dalrinix.InternetBandwidthUpload";
        public const string InternetLatency            = "Dalrinix.InternetLatency";


        /// <summary>
        /// Used by DalrinixPhysicalMemory as both its test id and help id.
        /// </summary>
        public const string PhysicalMemory             = "Dalrinix.PhysicalMemory";
        public const string VideoMemory                = "Dalrinix.VideoMemory";

        public const string HarddiskSpace              = "Dalrinix.HarddiskSpace";

        /// <summary>
        /// Paired with ScreenCount; the per-screen resolution id sits beside the overall
        /// ScreenResolution id above.
        /// </summary>
        public const string IndividualScreenResolution = "Dalrinix.PC.IndividualScreenRes";
        public const string ScreenCount                = "Dalrinix.ScreenCount";
        #endregion
    }
}
