/*
 * Classifies the machine's first processor against a minimum CPU requirement. GetValue reads the
 * name and vendor strings from the registry into a reused CpuInfo, and IsCpuTypeMetCondition turns
 * them into one of four result ids. That id becomes RawValue, and a matching message goes into the
 * "cpugen" variable. The constructor calls Init, which sets the test metadata and registers a
 * TestResult for each id, and those ids have to equal the strings the classifier returns. Any
 * exception during the read gives the Unknown result.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using QUADARIO.SystemTest.DALRINIX.Tests;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    internal class DalrinixCpuType : Test
    {
        /// <summary>
        /// One instance is kept for the test's lifetime, and each GetValue run overwrites its Name
        /// and Manufacturer.
        /// </summary>
        private readonly CpuInfo _cpuInfo;

        public DalrinixCpuType()
        {
            _cpuInfo = new CpuInfo();
            Init();
        }

        protected override void GetValue()
        {
            // Holds until the registry read succeeds; if the key is missing the method returns
            // with this value, the same "Unknown" result as an exception, and cpugen is never set.
            RawValue = "Unknown"; // Default CPU Family/Generation type.

            try
            {
                // check the Processor
                using (var processor = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
                {
                    if (processor == null) return;  // shouldn't be null

                    // get values for CPU
                    _cpuInfo.Name = ((processor.GetValue("ProcessorNameString") as string) ?? string.Empty).Trim();
                    _cpuInfo.Manufacturer = ((processor.GetValue("VendorIdentifier") as string) ?? string.Empty).Trim();
                }
                string value = IsCpuTypeMetCondition(_cpuInfo);
                RawValue = value;
                // Each case matches a string IsCpuTypeMetCondition can return; the default branch
                // gives the same text as NotMetRequirement.
                switch (value)
                {
                    case "NotMetRequirement":
                        SetVariable("cpugen", "CPU does not meet the minimum DALRINIX requirements");
                        break;
                    case "NonIntelCPU":
                        SetVariable("cpugen", "CPU is not an Intel.");
                        break;
                    case "Unknown":
                        SetVariable("cpugen", "Unknown CPU manufacturer.");
                        break;
                    case "DALRINIXMinimumRequirement":
                        SetVariable("cpugen", "CPU meets the minimum DALRINIX requirements");
                        break;
                    default:
                        SetVariable("cpugen", "CPU does not meet the minimum DALRINIX requirements");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(string.Format("Error in CPUDescription.GetValue(), message = [{0}]", ex.ToString()));
                RawValue = "Unknown";
                SetVariable("cpugen", "Unknown");
            }
        }

        public void Init()
        {
            // _defaultRecommendation has to be set before CreateResultsList, because the
            // NonIntelCPU result is built by appending to it.
            _title = Messages.Messages.TESTMSG_DC_TITLE_TEST_1162;
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.CpuType";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = "Minimum requirement: Intel Core i5 or i7 4th generation or equivalent.";
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;

            CreateResultsList();
        }

        private string IsCpuTypeMetCondition(CpuInfo cpuInfo)
        {
            // The IsIntelCpu check runs first, so an empty name or vendor only leads to Unknown
            // when that check passes.
            if (!cpuInfo.IsIntelCpu)
            {
                return "NonIntelCPU";
            }

            if (string.IsNullOrEmpty(cpuInfo.Name) || string.IsNullOrEmpty(cpuInfo.Manufacturer))
            {
                return "Unknown";
            }

            // Splitting on single spaces leaves empty tokens where spaces repeat, and those are
            // skipped below.
            var cpuNameList = cpuInfo.Name.Split(' ');
            foreach (var cpuName in cpuNameList)
            {
                if (string.IsNullOrEmpty(cpuName)) continue;

                // The pattern is not anchored and ignores case, so it is found inside a longer
                // token. "i7-4790K" matches as 4 followed by three digits, and "i5-10400" matches
                // as 1 followed by four digits. "i5-3570" fails because 3 is outside 4-9.
                if (Regex.IsMatch(cpuName, @"i[5,7]-([4-9][0-9]{3}|1[0-9]{3,4})[a-z,A-Z]{0,3}", RegexOptions.IgnoreCase))
                {
                    return "DALRINIXMinimumRequirement";
                }
            }

            // Reached for an Intel CPU whose name has no matching token, such as an i3 model or an
            // i5 below the 4 series.
            return "NotMetRequirement";
        }

        private void CreateResultsList()
        {
            AddTestResult(new TestResult("NonIntelCPU", // TestResultId
                                        "tr.1162.NonIntelCPU", //ResultTitle
                                        TestStatus.Failed, // TestStatus
                                        "Non Intel CPU is installed.",
                                        _defaultRecommendation + " Please ensure your processor is equivalent to the DALRINIX minimum requirement."));

            // Unlike NonIntelCPU, the Unknown result carries no recommendation text.
            AddTestResult(new TestResult("Unknown", // TestResultId
                                        "tr.1162.Unknown", //ResultTitle
                                        TestStatus.Failed, // TestStatus
                                        "Unknown CPU type.",
                                        null));

            AddTestResult(new TestResult("DALRINIXMinimumRequirement", // TestResultId
                                        "tr.1162.DALRINIXMinimumRequirement", //ResultTitle
                                        TestStatus.Success, // TestStatus
                                        Messages.Messages.TESTMSG_RUN_DESCRIPTION_TR_1162_0,
                                        null));

            AddTestResult(new TestResult("NotMetRequirement", // TestResultId
                                        "tr.1162.NotMetRequirement", //ResultTitle
                                        TestStatus.Failed, // TestStatus
                                        Messages.Messages.TESTMSG_RUN_DESCRIPTION_TR_1162_1,
                                        null));
        }
    }
}
