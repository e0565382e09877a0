using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace QUADARIO.EikonUpdater.Utilities
{
    /// <summary>
    /// Facts about this machine and its user that registration and check-update send.
    /// </summary>
    public static class MachineUtil
    {
        // The maker's name, as in the "Minerex Calleria\Eikon Data" folder the configuration lives in.
        private const string TRCertificateSubject = "Minerex Calleria";

        /// <summary>
        /// The machine's id as a GUID string: the hardware UUID on Windows, /etc/machine-id elsewhere.
        /// </summary>
        public static string GetMachineUUID()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return GetHardwareUUID();
            }
            return new Guid(File.ReadAllText("/etc/machine-id").Trim()).ToString();
        }

        private static string GetHardwareUUID()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject product in searcher.Get())
                {
                    return new Guid((string)product["UUID"]).ToString();
                }
            }
            return Guid.Empty.ToString();
        }

        public static string GetMachineUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// The address of the first working network adapter that is not a loopback, empty if none.
        /// </summary>
        public static string GetMacAddress()
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (adapter == null)
            {
                return string.Empty;
            }
            return string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Whether the maker's root certificate is among the machine's trusted roots.
        /// </summary>
        public static bool HasTRCertificate()
        {
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().Any(c => c.Subject.Contains(TRCertificateSubject));
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The machine's primary DNS suffix.
        /// </summary>
        public static string GetDnsSuffix()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        /// <summary>
        /// The Windows domain of the current user (the machine name when not in a domain).
        /// </summary>
        public static string GetDomainName()
        {
            return Environment.UserDomainName;
        }
    }
}
