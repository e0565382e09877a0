/*
 * Decides whether the installed Windows version and edition are supported. GetValue fetches
 * OperatingSystemInfo through OSInfoUtils and substitutes a zeroed instance if that throws.
 * ProcessValue then walks the version checks in order and selects a single TestResult built on the
 * spot, so Init only sets metadata. Windows 7 (6.1) needs a listed edition and service pack 1 or
 * later, while Windows 8.1 (6.3) and Windows 10 (10.0) need 64-bit and a listed edition. Windows
 * 8.1 also needs an update checked through WMIQuery, and everything else ends in the UnsupportedOS
 * warning.
 */
using System;
using System.Linq;
using QUADARIO.SystemTest.Messages;
using QUADARIO.SystemTest.Utils;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteSoftware
{
    public class DalrinixSupportedOperatingSystem : Test
    {
        private OperatingSystemInfo _osInfo;

        /// <summary>
        /// Editions accepted for Windows 7, matched with Contains against the detected Edition; the
        /// list includes Home Premium and the E and N variants.
        /// </summary>
        private readonly OperatingSystemSku[] _windows7SupportedEdition = new[]
                                                                   {
                                                                       OperatingSystemSku.Enterprise,
                                                                       OperatingSystemSku.EnterpriseE,
                                                                       OperatingSystemSku.EnterpriseN,
                                                                       OperatingSystemSku.Ultimate,
                                                                       OperatingSystemSku.UltimateE,
                                                                       OperatingSystemSku.UltimateN,
                                                                       OperatingSystemSku.Professional,
                                                                       OperatingSystemSku.ProfessionalE,
                                                                       OperatingSystemSku.ProfessionalN,
                                                                       OperatingSystemSku.HomePremium,
                                                                       OperatingSystemSku.HomePremiumE,
                                                                       OperatingSystemSku.HomePremiumN
                                                                   };

        /// <summary>
        /// Windows 8.1 accepts Core, Professional and Enterprise with their N variants, but no E
        /// variants.
        /// </summary>
        private readonly OperatingSystemSku[] _windows8Point1SupportedEdition = new[]
                                                                   {
                                                                       OperatingSystemSku.Core,
                                                                       OperatingSystemSku.CoreN,
                                                                       OperatingSystemSku.Professional,
                                                                       OperatingSystemSku.ProfessionalN,
                                                                       OperatingSystemSku.Enterprise,
                                                                       OperatingSystemSku.EnterpriseN
                                                                   };

        /// <summary>
        /// Windows 10 accepts the same set as Windows 8.1 plus ProfessionalE.
        /// </summary>
        private readonly OperatingSystemSku[] _windows10SupportedEditions = new[]
                                                                    {
                                                                        OperatingSystemSku.Core,
                                                                        OperatingSystemSku.CoreN,
                                                                        OperatingSystemSku.Professional,
                                                                        OperatingSystemSku.ProfessionalE,
                                                                        OperatingSystemSku.ProfessionalN,
                                                                        OperatingSystemSku.Enterprise,
                                                                        OperatingSystemSku.EnterpriseN
                                                                    };

        public DalrinixSupportedOperatingSystem()
        {
            Init();
        }

        /// <summary>
        /// Called once from the constructor; it registers no results because ProcessValue supplies
        /// them through SelectTestResult.
        /// </summary>
        public void Init()
        {
            _title = "Operating System: ";
            _groupId = TestGroups.DalrinixPrerequisiteSoftwareTestGroup.GroupId;
            _testId = "Dalrinix.OS";
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation =
                "Supported: Windows 7 SP 1 (Home Premium, Professional, Enterprise, Ultimate),\r\n" +
                " Windows 8.1 Update 1 (Basic, Pro, Enterprise) 64-Bit,\r\n" +
                " Windows 10 (Home, Pro, Enterprise) 64-Bit (DALRINIX 6.5.2 and above).";
            _groupName = TestGroups.DalrinixPrerequisiteSoftwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            try
            {
                // Get OS info
                _osInfo = OSInfoUtils.GetOperatingSystemInfo();
                // RawValue holds the OS info's text form, and it is not set when retrieval fails.
                RawValue = _osInfo.ToString();
            }
            catch (Exception ex)
            {
                Logger.Trace(string.Format("Error in DalrinixSupportedOperatingSystem.GetValue(), message = [{0}]", ex.ToString()));

                // These values make ProcessValue's first check fire, so a failed read reports
                // CannotRetrieveData instead of being matched as an OS version.
                _osInfo = new OperatingSystemInfo
                {
                    Bitness = 0,
                    Caption = string.Empty,
                    CsdVersion = string.Empty,
                    Edition = 0,
                    Version = new Version("0.0")
                };
            }
        }

        protected override void ProcessValue()
        {
            // A read that succeeds but returns an empty caption and edition 0 is treated the same
            // way as an exception in GetValue.
            if (string.IsNullOrEmpty(_osInfo.Caption) && _osInfo.Edition == 0)
            {
                // WMI issue
                SelectTestResult(new TestResult(
                    "CannotRetrieveData",
                    "CannotRetrieveData",
                    TestStatus.Error,
                    Messages.Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA,
                    Messages.Messages.PleaseEnableWMIService));
                return;
            }

            // Bitness is not checked for Windows 7, so 32-bit and 64-bit installs both pass. A
            // supported edition with ServicePack.Major 0 falls through to UnsupportedOS.
            if (_osInfo.Version.Major == 6 && _osInfo.Version.Minor == 1)
            {
                // Windows 7
                if (_windows7SupportedEdition.Contains(_osInfo.Edition) && _osInfo.ServicePack.Major >= 1) // DALRINIX requires SP 1
                {
                    SelectTestResult(
                        new TestResult("SupportedWin7Edition", "SupportedOS", TestStatus.Success, _osInfo.ToString(), null));

                    return;
                }

                SelectUnsupportedOsTestResult();
                return;
            }

            // A 32-bit 6.3 install skips this block, fails the Windows 10 check as well and ends
            // as UnsupportedOS.
            if (_osInfo.Version.Major == 6 && _osInfo.Version.Minor == 3 && _osInfo.Bitness == 64) // DALRINIX requires 64-bit 
            {
                // Windows 8.1
                if (_windows8Point1SupportedEdition.Contains(_osInfo.Edition))
                {
                    // The update check runs only for a supported 8.1 edition, and its nullable
                    // result is stored on _osInfo.
                    _osInfo.IsWindows8Point1Update1Installed =
                        WMIQuery.IsMicrosoftKbInstalled(_osInfo.Windows8PointOneUpdate1RequiredServicePack);

                    // A null result is handled like false and leads to the Warning below.
                    if (_osInfo.IsWindows8Point1Update1Installed !=null && _osInfo.IsWindows8Point1Update1Installed.Value)
                    {
                        SelectTestResult(
                            new TestResult("SupportedWin8.1Edition", "SupportedOS", TestStatus.Success, _osInfo.ToString(), null));
                        return;
                    }

                    // A supported edition that lacks the update gets a Warning, not a failure.
                    SelectTestResult(
                        new TestResult("SupportedWin8.1EditionWithoutUpdate1", "SupportedOS", TestStatus.Warning,
                            _osInfo.ToString(), "KB2919355 is required for Windows 8.1"));

                    return;
                }

                SelectUnsupportedOsTestResult();
                return;
            }

            if (_osInfo.Version.Major == 10 && _osInfo.Version.Minor == 0 && _osInfo.Bitness == 64) // DALRINIX requires 64-bit 
            {
                // Windows 10
                if (_windows10SupportedEditions.Contains(_osInfo.Edition))
                {
                    SelectTestResult(
                        new TestResult("SupportedWin10.Edition", "SupportedOS", TestStatus.Success, _osInfo.ToString(), null));
                    return;
                }
                SelectUnsupportedOsTestResult();
                return;
            }

            // Any other version, such as 6.2 or 6.0, lands here.
            SelectUnsupportedOsTestResult();
        }

        /// <summary>
        /// Unsupported systems are reported as a Warning, with the OS text as the description.
        /// </summary>
        private void SelectUnsupportedOsTestResult()
        {
            SelectTestResult(new TestResult("UnsupportedOS", "UnsupportedOS", TestStatus.Warning, _osInfo.ToString(), null));
        }
    }
}
