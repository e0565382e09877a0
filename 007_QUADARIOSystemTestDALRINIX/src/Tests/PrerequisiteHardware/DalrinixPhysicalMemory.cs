/*
 * Physical-memory prerequisite test that decides pass or fail from installed memory and, failing
 * that, from memory reported as usable. GetValue reads installed module capacity and total usable
 * memory, either from the mock strings or from WMI. It turns them into a RawValue that names one
 * of the five results registered in the constructor, and sets the variables the result texts refer
 * to. Any read or parse error is logged and leaves the amount at 0, which moves the decision to
 * the next fallback.
 */
using System;
using System.Linq;
using QUADARIO.SystemTest.Core.Utils;
using QUADARIO.SystemTest.Utils;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    using Messages = QUADARIO.SystemTest.Messages.Messages;

	public class DalrinixPhysicalMemory : Test
	{
		/// <summary>
		/// 1073741824 bytes; it converts mock GB figures to bytes and is the divisor when rounding
		/// to GB.
		/// </summary>
		private const long OneGB = 1024 * 1024 * 1024;

        /// <summary>
        /// 2 × 1024³ bytes, the pass threshold used for both the installed and the usable checks.
        /// </summary>
        private const ulong MinimumRequirement = 2147483648 ;

        /// <summary>
        /// 8 × 1024³ bytes; it is only shown to the user through the recRam variable and takes no
        /// part in the pass or fail decision.
        /// </summary>
        private const ulong RecommendedMemory = 8589934592;

        /// <summary>
        /// When non-null, this string replaces the WMI query. "n/a" means no data, and a number is
        /// read as GB.
        /// </summary>
        private string _physicalMemoryMock;
        public string PhysicalMemoryMock
        {
            get { return _physicalMemoryMock; }
            set { _physicalMemoryMock = value; }
        }
        private string _usableMemoryMock;
        public string UsableMemoryMock
        {
            get { return _usableMemoryMock; }
            set { _usableMemoryMock = value; }
        }

        public DalrinixPhysicalMemory()
		{
			_title = "Physical Memory: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = TestCaseIds.PhysicalMemory;
            _helpId = _testId;
            _defaultDescription = Messages.TESTMSG_DEFAULT_DESCRIPTION_DALRINIX_PHYSICAL_MEMORY;
			_defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
			IsHelpAvailable = false;
            // Registers the five outcomes whose first argument must equal a string GetValue
            // assigns to RawValue.
            CreateResultsList();
		}

        private void CreateResultsList()
        {
            AddTestResult(new TestResult("notEnoughMemory", "dalrinix.physical_memory.below.2G", TestStatus.Failure, null, Messages.TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_NOT_ENOUGH_MEMORY)); // happen when there's not enough memory
			AddTestResult(new TestResult("memoryOK", "dalrinix.physical_memory.over.2G", TestStatus.Success, null, Messages.TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_OK)); // happens when there is enough memory
			AddTestResult(new TestResult("unableToRetrieveDataError", "dalrinix.physical_memory.error.unable_to_retrieve_data", TestStatus.Warning, Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, Messages.TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_NOT_FOUND)); // happens when memory data cannot be found
            AddTestResult(new TestResult("vmMemoryTooLow", "dalrinix.physical_memory.vmMemoryTooLow", TestStatus.Failure, "%(runPropertyURI='usable')", Messages.TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_NOT_ENOUGH_MEMORY)); // happen when there's not enough memory
            AddTestResult(new TestResult("vmMemoryOK", "dalrinix.physical_memory.vmMemoryOK", TestStatus.Success, "%(runPropertyURI='usable')", Messages.TESTMSG_DEFAULT_RECOMMENDATION_DALRINIX_PHYSICAL_MEMORY_OK)); // happen when there is enough memory
        }

		protected override void GetValue()
		{
            // These are set before any reading, so the minimum and recommended amounts are
            // available whichever result is chosen.
            SetVariable("minRam", Format.FormatNumeric(MinimumRequirement.ToString(), "bytes,KB,MB,GB", 1024, 1));
            SetVariable("recRam", Format.FormatNumeric(RecommendedMemory.ToString(), "bytes,KB,MB,GB", 1024, 1));

            ulong installedMemoryRaw = 0;
            var installedMemoryRawWithUnit = "- GB";
            // A mock of "1.5" gives 1.5 × 1073741824 = 1610612736 bytes. float.Parse follows the
            // current culture, and if parsing fails the amount stays 0 and the unit text stays "-
            // GB".
            if (_physicalMemoryMock != null)
            {
                try
                {
            		if (!_physicalMemoryMock.Equals("n/a"))
            		{
                		installedMemoryRaw = Convert.ToUInt64(float.Parse(_physicalMemoryMock)*OneGB);
           				installedMemoryRawWithUnit = string.Format("{0} GB", _physicalMemoryMock);
            		}
                }
                catch (Exception ex)
                {
                    Logger.Trace(string.Format("Error in {0}, message = [{1}]", "DalrinixPhysicalMemory.GetValue()", ex.ToString()));
                }
            }
            else
            {
                try
                {
                    // Win32_PhysicalMemory returns one Capacity per installed module; the values
                    // are summed. For example, two modules of 4294967296 give 8589934592. A null
                    // array leaves the amount at 0.
                    string[] wmiMemoryRaw = WMIQuery.GetWMIStringValues("SELECT Capacity FROM Win32_PhysicalMemory", "Capacity");
                    if (wmiMemoryRaw != null)
                    {
                        installedMemoryRaw = wmiMemoryRaw.Aggregate((ulong) 0,
                                                                    (current, s) => current + Convert.ToUInt64(s));
                        installedMemoryRawWithUnit = Format.FormatNumeric(installedMemoryRaw.ToString(),
                                                                          "bytes,KB,MB,GB", 1024, 1);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(string.Format("Error in {0}, message = [{1}]", "DalrinixPhysicalMemory.GetValue()", ex.ToString()));
                }
            }

            // WMI from client
            ulong usableMemoryRaw = 0;
            var usableMemoryRawWithUnit = "";
            // For Mock data
            if (_usableMemoryMock != null)
            {
                try
                {
                    // Same rules as the installed mock: "n/a" or a parse failure leaves usable at
                    // 0 with empty unit text.
                    if (!_usableMemoryMock.Equals("n/a"))
                    {
                        usableMemoryRaw = Convert.ToUInt64(float.Parse(_usableMemoryMock) * OneGB);
                        usableMemoryRawWithUnit = _usableMemoryMock + " GB";
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(string.Format("Error in {0}, message = [{1}]", "Memory.GetValue()", ex.ToString()));
                }
            }
            else
            {
                // Real case
                try
                {
                    // Win32_ComputerSystem reports a single total, the memory the operating system
                    // can use, and this is the fallback when no installed figure is available.
                    string wmiClientMemoryRaw = WMIQuery.GetWMIStringValue("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", "TotalPhysicalMemory");
                    usableMemoryRaw = Convert.ToUInt64(wmiClientMemoryRaw);
                    usableMemoryRawWithUnit = Format.FormatNumeric(wmiClientMemoryRaw, "bytes,KB,MB,GB", 1024, 1);
                }
                catch (Exception ex)
                {
                    Logger.Trace(string.Format("Error in {0}, message = [{1}]", "Memory.GetValue()", ex.ToString()));
                }
            }
            Logger.Trace("Memory.GetValue(): installedMemory = " + installedMemoryRaw + ", installedMemoryWithUnit = " + installedMemoryRawWithUnit);
            Logger.Trace("Memory.GetValue(): usableMemory = " + usableMemoryRaw + ", usableMemoryWithUnit = " + usableMemoryRawWithUnit);
 
            // Installed memory decides when it is known; otherwise usable memory is used, as on a
            // VM. Below 2 GiB, usable memory is rounded to one decimal GB before comparing. For
            // example, 2100000000 bytes is 1.956 GB and rounds to 2.0, which is not below 2.0, so
            // the result is vmMemoryOK, while 1932735283 bytes rounds to 1.8 and gives
            // vmMemoryTooLow. If both amounts are 0, the unable-to-retrieve result is chosen and
            // no installed or usable variables are set.
            if (installedMemoryRaw > 0)
            {
                // For real PC
                RawValue = installedMemoryRaw < MinimumRequirement ? "notEnoughMemory" : "memoryOK";
                SetVariable("installed", installedMemoryRawWithUnit);
                // Shown as "- GB" when usable memory could not be read, so the text never displays
                // 0.
                SetVariable("usable", usableMemoryRaw > 0 ? usableMemoryRawWithUnit : "- GB");
            }else if (usableMemoryRaw > 0)
            {
                // For VM
                RawValue = usableMemoryRaw < MinimumRequirement
                               ? (RoundMemoryToGB(usableMemoryRaw) < RoundMemoryToGB(MinimumRequirement))
                                     ? "vmMemoryTooLow"
                                     : "vmMemoryOK"
                               : "vmMemoryOK";
                // The vm results describe themselves through the 'usable' variable, and the raw
                // byte counts are also exposed without units.
                SetVariable("installed", "- GB");
                SetVariable("usable", usableMemoryRawWithUnit);
                SetVariable("usable - no unit", Convert.ToString(usableMemoryRaw));
                SetVariable("minRequirement", Convert.ToString(MinimumRequirement));
            }else
            {
                RawValue = "unableToRetrieveDataError";
            }
		}

        float RoundMemoryToGB(ulong memoryInByte)
        {
            // Rounds half away from zero to one decimal; for example, 1.95 GB becomes 2.0, not
            // 1.9.
            return (float)Math.Round(memoryInByte / (double)(OneGB), 1, MidpointRounding.AwayFromZero) ;
        }
	}
}
