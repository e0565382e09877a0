/*
 * Reads the computer model with a WMI query and stores it in the "pcModel" variable. The
 * constructor calls Init, which sets the metadata and registers a Skip result and an Error result.
 * GetValue chooses between them by writing the matching key into RawValue.
 */
using System;
using System.Linq;
using System.Management;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    internal class DalrinixPcModel : Test
    {
        /// <summary>
        /// The success and failure branches both write to this variable name.
        /// </summary>
        private const string PcModel = "pcModel";

        public DalrinixPcModel()
        {
            Init();
        }

        protected override void GetValue()
        {
            // "default" is the Skip result key, so it stays set after a successful read.
            RawValue = "default";

            try
            {
                string result;
                // Only the first returned row is used. With no rows, the result is null, which is
                // stored as "Unknown". A null Model value makes ToString throw, which leads to the
                // catch block.
                using (var searcher = new ManagementObjectSearcher("Select Model from Win32_ComputerSystem"))
                using (var items = searcher.Get())
                    result = items.Cast<ManagementBaseObject>()
                                  .Select(item => item["Model"].ToString())
                                  .FirstOrDefault();

                SetVariable(PcModel, (string.IsNullOrEmpty(result)) ? "Unknown" : result);
            }
            catch( Exception ex )
            {
                // Must equal the key registered for the Error result in CreateResultsList.
                RawValue = "unableToRetrieveDataError";
                SetVariable(PcModel, "unknown");
                Logger.Warning("[DalrinixPcModel] cannot get model {0}", ex.Message);
            }
        }

        public void Init()
        {
            _title = Messages.Messages.TESTMSG_DC_TITLE_TEST_1164;
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.PC.Model";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;

            CreateResultsList();
        }

        private void CreateResultsList()
        {
            AddTestResult(new TestResult("default", "tr.1164.default", TestStatus.Skip, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TR_1164_0, null));
            AddTestResult(new TestResult("unableToRetrieveDataError", "tr.error.unable_to_retrieve_data", TestStatus.Error, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, Messages.Messages.PleaseEnableWMIService));
        }
    }
}
