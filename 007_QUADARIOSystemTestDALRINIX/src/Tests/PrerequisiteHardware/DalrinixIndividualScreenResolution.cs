/*
 * Reads the pixel bounds of every attached screen and lists them as the description. The test is
 * marked a warning when any single screen falls short. GetValue must run before ProcessValue,
 * which only maps the RawValue flag to a status.
 */
using System.Linq;
using System.Windows.Forms;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    /// <summary>
    /// Warns when any single monitor is below 1024 x 768 in either dimension.
    /// </summary>
    public class DalrinixIndividualScreenResolution : Test
    {
        private const int MinWidth = 1024;
        private const int MinHeight = 768;

        public DalrinixIndividualScreenResolution()
        {
            _title = "Individual Screen Resolution: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = TestCaseIds.IndividualScreenResolution;
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation = "Minimum supported for each screen: 1024 x 768";
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            var sizes = Screen.AllScreens.Select(screen => screen.Bounds.Size).ToArray();

            _defaultDescription = string.Join("; ", sizes.Select(size => size.Width + " x " + size.Height));
            // Screens of 1920 x 1080 and 1280 x 720 give "1920 x 1080; 1280 x 720" and
            // ScreenSizeTooSmall, since 720 < 768. The check is strictly less-than, so exactly
            // 1024 x 768 passes.
            RawValue = sizes.Any(size => size.Width < MinWidth || size.Height < MinHeight) ? "ScreenSizeTooSmall" : "ScreenSizeOK";
        }

        protected override void ProcessValue()
        {
            // The result id is fixed; only the status differs between the two outcomes.
            _resultID = "DALRINIX.IndividualScreenResolution.default";
            _status = RawValue == "ScreenSizeOK" ? TestStatus.Success : TestStatus.Warning;
        }
    }
}
