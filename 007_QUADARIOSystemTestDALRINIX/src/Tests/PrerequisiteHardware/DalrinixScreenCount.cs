/*
 * Counts the attached screens and reports the number as an informational result, such as "2
 * screen(s)". GetValue sets both RawValue and the description, and ProcessValue only adds the
 * fixed result id and status, so GetValue must run first.
 */
using System.Windows.Forms;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    /// <summary>
    /// Reports how many monitors are attached; information only.
    /// </summary>
    public class DalrinixScreenCount : Test
    {
        public DalrinixScreenCount()
        {
            _title = "Screen Count: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = TestCaseIds.ScreenCount;
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            RawValue = Screen.AllScreens.Length.ToString();
            _defaultDescription = RawValue + " screen(s)";
        }

        protected override void ProcessValue()
        {
            _resultID = "DALRINIX.ScreenCount.default";
            // The status is Inform for any count, one screen included.
            _status = TestStatus.Inform;
        }
    }
}
