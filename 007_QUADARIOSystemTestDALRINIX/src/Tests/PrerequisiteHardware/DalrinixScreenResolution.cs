/*
 * Compares the virtual screen size from ScreenInfoUtils with a 1024 x 768 minimum. GetValue sets
 * RawValue and the size text, and ProcessValue turns RawValue into a status.
 */
using QUADARIO.SystemTest.Utils;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    public class DalrinixScreenResolution : Test
    {
        private const int MinWidth = 1024;
        private const int MinHeight = 768;

        public DalrinixScreenResolution()
        {
            _title = "Screen Resolution: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.PC.ScreenRes";
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation = "Minimum supported: 1024 x 768";
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            var size = ScreenInfoUtils.GetVirtualScreenSize();

            _defaultDescription = size.Item1 + " x " + size.Item2;
            // Either dimension below its minimum fails the check: 1280 x 720 gives
            // ScreenSizeTooSmall because 720 is below 768.
            if (size.Item1 < MinWidth || size.Item2 < MinHeight)
            {
                RawValue = "ScreenSizeTooSmall";
            }
            else
            {
                RawValue = "ScreenSizeOK";
            }
        }

        protected override void ProcessValue()
        {
            _resultID = "DALRINIX.ScreenResolution.default";
            // Any RawValue other than ScreenSizeOK, including one never set, gives Warning.
            _status = RawValue == "ScreenSizeOK" ? TestStatus.Success : TestStatus.Warning;
        }
    }
}
