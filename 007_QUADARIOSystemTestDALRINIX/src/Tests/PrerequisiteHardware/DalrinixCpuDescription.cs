using System;
using Microsoft.Win32;
using QUADARIO.SystemTest;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    /// <summary>
    /// Gets the CPU description.
    /// </summary>
    class DalrinixCpuDescription : Test
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public DalrinixCpuDescription()
        {
            Init();
        }

        /// <summary>
        /// Determine the CPU description.
        /// </summary>
        protected override void GetValue()
        {
            const string processorPath = "HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0";
            // RawValue selects the result: "default" matches the Inform result registered in
            // CreateResultsList, so it must equal that key exactly.
            RawValue = "default";
            try
            {
                // A missing key leaves regKey null and a missing value makes GetValue return null;
                // either throws below and falls to the catch, so no separate null checks are
                // needed.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(processorPath, false))
                    SetVariable("cpudesc", regKey.GetValue("ProcessorNameString").ToString().Trim());
            }
            catch (Exception e)
            {
                Logger.Trace(string.Format("Error in DalrinixCPUDescription.GetValue(), message = [{0}]", e), new object[0]);
                // Must match the key of the Error result registered in CreateResultsList.
                RawValue = "unableToRetrieveDataError";
                SetVariable("cpudesc", "unknown");
            }
        }

        /// <summary>
        /// Initialize the class content.
        /// </summary>
        public void Init()
        {
            _title = QUADARIO.SystemTest.Messages.Messages.TESTMSG_DC_TITLE_TEST_1160;
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.CpuDescription";
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
            CreateResultsList();
        }

        private void CreateResultsList()
        {
            // The first argument of each result is the key GetValue assigns to RawValue.
            AddTestResult(new TestResult("default", "tr.1160.default", TestStatus.Inform, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TR_1160_1, null));
            AddTestResult(new TestResult("unableToRetrieveDataError", "tr.error.unable_to_retrieve_data", TestStatus.Error, Messages.Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, null));
        }
    }
}
