/*
 * Reads the first Win32_OperatingSystem instance through WMI into an OperatingSystemInfo that can
 * format itself for display. GetOperatingSystemInfo fills every property except
 * IsWindows8Point1Update1Installed. That property stays null until a caller sets it, and ToString
 * then leaves out the Update 1 clause. Edition is cast from the raw SKU number, so a number
 * outside OperatingSystemSku arrives as an unnamed enum value rather than failing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;

namespace QUADARIO.SystemTest.Utils
{
    public static class OSInfoUtils
    {
        /// <summary>
        /// Reads Win32_OperatingSystem; throws when WMI cannot answer.
        /// </summary>
        public static OperatingSystemInfo GetOperatingSystemInfo()
        {
            using (var searcher = new ManagementObjectSearcher(
                "SELECT Caption, CSDVersion, Version, OSArchitecture, OperatingSystemSKU, ServicePackMajorVersion FROM Win32_OperatingSystem"))
            {
                // First throws InvalidOperationException when the query returns no instance. Get
                // runs the query at this point.
                var os = searcher.Get().Cast<ManagementBaseObject>().First();
                // Bitness is 64 only when OSArchitecture starts with "64", as in "64-bit"; any
                // other text gives 32. CSDVersion is kept untrimmed, unlike Caption. ServicePack
                // keeps only the major number, so a major version of 1 becomes 1.0.
                return new OperatingSystemInfo
                {
                    Caption = Convert.ToString(os["Caption"]).Trim(),
                    CsdVersion = Convert.ToString(os["CSDVersion"]),
                    Version = new Version(Convert.ToString(os["Version"])),
                    Bitness = Convert.ToString(os["OSArchitecture"]).StartsWith("64") ? 64 : 32,
                    Edition = (OperatingSystemSku)Convert.ToInt32(os["OperatingSystemSKU"], CultureInfo.InvariantCulture),
                    ServicePack = new Version(Convert.ToInt32(os["ServicePackMajorVersion"], CultureInfo.InvariantCulture), 0)
                };
            }
        }
    }

    public class OperatingSystemInfo
    {
        public int Bitness { get; set; }
        public string Caption { get; set; }
        public string CsdVersion { get; set; }
        public OperatingSystemSku Edition { get; set; }
        public Version Version { get; set; }
        /// <summary>
        /// Defaults to 0.0; GetOperatingSystemInfo always replaces it with major.0.
        /// </summary>
        public Version ServicePack { get; set; } = new Version(0, 0);

        /// <summary>
        /// Windows 8.1 needs this update (Update 1) for DALRINIX.
        /// </summary>
        public string Windows8PointOneUpdate1RequiredServicePack { get { return "KB2919355"; } }

        /// <summary>
        /// Null means not yet determined; ToString appends a clause only when it has a value.
        /// </summary>
        public bool? IsWindows8Point1Update1Installed { get; set; }

        public override string ToString()
        {
            // For example, Caption "Microsoft Windows 8.1 Pro", an empty CsdVersion, Version
            // 6.3.9600 and Bitness 64 give "Microsoft Windows 8.1 Pro (6.3.9600, 64-bit)". The
            // Trim removes the space left by the empty CsdVersion.
            var text = string.Format("{0} ({1}, {2}-bit)", (Caption + " " + CsdVersion).Trim(), Version, Bitness);
            if (IsWindows8Point1Update1Installed.HasValue)
                text += IsWindows8Point1Update1Installed.Value ? ", Update 1 installed" : ", Update 1 not installed";
            return text;
        }
    }

    /// <summary>
    /// Editions by their Win32_OperatingSystem OperatingSystemSKU number; 0 means none.
    /// </summary>
    public enum OperatingSystemSku
    {
        Ultimate = 1,
        HomePremium = 3,
        Enterprise = 4,
        HomePremiumN = 26,
        EnterpriseN = 27,
        UltimateN = 28,
        Professional = 48,
        ProfessionalN = 49,
        HomePremiumE = 68,
        ProfessionalE = 69,
        EnterpriseE = 70,
        UltimateE = 71,
        CoreN = 98,
        Core = 101
    }
}
