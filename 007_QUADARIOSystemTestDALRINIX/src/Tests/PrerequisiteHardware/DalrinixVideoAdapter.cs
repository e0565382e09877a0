/*
 * Queries WMI for every video controller's AdapterRAM, takes the largest value and reports it as
 * the formatted videoMemory variable of an informational result. The constructor registers two
 * results, keyed default and unableToRetrieveDataError, and GetValue picks one by writing its key
 * to RawValue. Any failure selects the warning key: WMI not answering, a value that does not
 * convert, or no controller at all. That result also carries the PleaseEnableWMIService message.
 */
using System;
using System.Linq;
using QUADARIO.SystemTest.Core.Utils;
using QUADARIO.SystemTest.Utils;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    using Messages = QUADARIO.SystemTest.Messages.Messages;

    /// <summary>
    /// Reports the memory of the largest video adapter, read through WMI; information only.
    /// </summary>
    public class DalrinixVideoAdapter : Test
    {
        public DalrinixVideoAdapter()
        {
            _title = "Video Memory: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = TestCaseIds.VideoMemory;
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
            CreateResultsList();
        }

        private void CreateResultsList()
        {
            AddTestResult(new TestResult("default", "dalrinix.video_memory.default", TestStatus.Inform, "%(runPropertyURI='videoMemory')", null));
            AddTestResult(new TestResult("unableToRetrieveDataError", "dalrinix.video_memory.error.unable_to_retrieve_data", TestStatus.Warning, Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, Messages.PleaseEnableWMIService));
        }

        protected override void GetValue()
        {
            // Max throws on an empty sequence, so a machine that reports no controller also ends
            // in the catch.
            try
            {
                // One AdapterRAM value per adapter; the largest is reported.
                var adapterMemory = WMIQuery.GetWMIStringValues("SELECT AdapterRAM FROM Win32_VideoController", "AdapterRAM")
                    .Select(s => Convert.ToUInt64(s)).Max();
                // For example, controllers reporting 536870912 and 1073741824 give 1073741824
                // here, which is then formatted through the same 1024-step unit list as the disk
                // test.
                SetVariable("videoMemory", Format.FormatNumeric(adapterMemory.ToString(), "bytes,KB,MB,GB", 1024, 1));
                RawValue = "default";
            }
            catch (Exception ex)
            {
                // The exception details only reach the trace; RawValue selects the warning result.
                Logger.Trace(string.Format("Error in {0}, message = [{1}]", "DalrinixVideoAdapter.GetValue()", ex.ToString()));
                RawValue = "unableToRetrieveDataError";
            }
        }
    }
}
