/*
 * Reads the computer's manufacturer with a WMI query and stores it in the "pcManufacturer"
 * variable. The constructor runs Init, which sets the test metadata and registers two results.
 * GetValue then sets RawValue to one of those result keys, so the strings in both places must
 * match.
 */
using System;
using System.Linq;
using System.Management;
using QUADARIO.SystemTest.DALRINIX.Util;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    public class DalrinixPcManufacturer : Test
    {
        public DalrinixPcManufacturer()
        {
            Init();
        }

        protected override void GetValue()
        {
            // RawValue starts as "default", the key of the Skip result, and keeps it when the
            // query succeeds.
            RawValue = "default";

            try
            {
                string result;
                // Only the first WMI row counts. With no rows, FirstOrDefault returns null, which
                // is stored as "Unknown". A null property value makes ToString throw, which leads
                // to the catch block.
                using (var searcher = new ManagementObjectSearcher("Select Manufacturer from Win32_ComputerSystem"))
                using (var items = searcher.Get())
                    result = items.Cast<ManagementBaseObject>()
                                  .Select(item => item["Manufacturer"].ToString())
                                  .FirstOrDefault();

                SetVariable("pcManufacturer", string.IsNullOrEmpty(result) ? "Unknown" : result);
            }
            catch( Exception ex )
            {
                // Any exception switches to the Error result key and stores a lowercase "unknown".
                RawValue = "unableToRetrieveDataError";
                SetVariable("pcManufacturer", "unknown");
                Logger.Warning("[DalrinixPcManufacturer] cannot get manufacturer: {0}", ex.Message);
            }
        }

        public void Init()
        {
            _title = Messages.Messages.TESTMSG_DC_TITLE_TEST_1163;
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.PC.Manufacturer";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;

            CreateResultsList();
        }

        private void CreateResultsList()
        {
            // The first argument of each TestResult is the key that GetValue writes into RawValue.
            AddTestResult(new TestResult("default", "tr.1163.default", TestStatus.Skip, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TR_1163_0, null));
            AddTestResult(new TestResult("unableToRetrieveDataError", "tr.error.unable_to_retrieve_data", TestStatus.Error, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, Messages.Messages.PleaseEnableWMIService));
        }
    }
}
