/*
 * Measures free space on the drive holding the current user's local application data folder, and
 * picks one of two registered results by key. The constructor registers both results. GetValue
 * sets the drive and freeSpace variables named in the default result's template, then writes the
 * chosen key to RawValue. Any exception along the way leaves the warning key instead.
 */
using System;
using System.IO;
using QUADARIO.SystemTest.Core.Utils;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    using Messages = QUADARIO.SystemTest.Messages.Messages;

    /// <summary>
    /// Reports the free space on the drive that holds the user's local application data, where
    /// DALRINIX installs; information only.
    /// </summary>
    public class DalrinixHardiskSpace : Test
    {
        public DalrinixHardiskSpace()
        {
            _title = "Hard Disk Space: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = TestCaseIds.HarddiskSpace;
            _helpId = _testId;
            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
            CreateResultsList();
        }

        private void CreateResultsList()
        {
            // The first argument of each result is the key that GetValue writes to RawValue. Each
            // %(runPropertyURI='...') placeholder names a variable that GetValue sets.
            AddTestResult(new TestResult("default", "dalrinix.harddisk_space.default", TestStatus.Inform, "%(runPropertyURI='freeSpace') free on %(runPropertyURI='drive')", null));
            AddTestResult(new TestResult("unableToRetrieveDataError", "dalrinix.harddisk_space.error.unable_to_retrieve_data", TestStatus.Warning, Messages.TESTMSG_RUN_DESCRIPTION_TO_ERROR_UNNABLE_TO_RETRIEVE_DATA, null));
        }

        protected override void GetValue()
        {
            try
            {
                // GetPathRoot reduces the folder to its drive root; for example,
                // D:\Profiles\AppData\Local gives D:\.
                var drive = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
                SetVariable("drive", drive.Name);
                // The byte count is passed as text, together with the unit list and the 1024 step
                // between units.
                SetVariable("freeSpace", Format.FormatNumeric(drive.AvailableFreeSpace.ToString(), "bytes,KB,MB,GB", 1024, 1));
                // RawValue is set last, so a failure in either SetVariable call still ends with
                // the error key.
                RawValue = "default";
            }
            catch (Exception ex)
            {
                // The exception only goes to the trace; the user sees the generic
                // unable-to-retrieve message.
                Logger.Trace(string.Format("Error in {0}, message = [{1}]", "DalrinixHardiskSpace.GetValue()", ex.ToString()));
                RawValue = "unableToRetrieveDataError";
            }
        }
    }
}
