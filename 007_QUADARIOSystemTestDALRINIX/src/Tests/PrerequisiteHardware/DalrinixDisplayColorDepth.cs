/*
 * Checks the primary screen's color depth against a 32-bit minimum. GetValue must run before
 * ProcessValue, because ProcessValue derives the status from the bits-per-pixel value that
 * GetValue stores in a field.
 */
using System.Globalization;
using System.Windows.Forms;

namespace QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware
{
    public class DalrinixDisplayColorDepth : Test
    {
        private const int MinimumColorDepth = 32;

        // the current monitor's color depth in Bits per Pixel
        private int _bitsPerPixel;

        public DalrinixDisplayColorDepth()
        {
            _title = "Display Color Depth: ";
            _groupId = TestGroups.DalrinixPrerequisiteHardwareTestGroup.GroupId;
            _testId = "Dalrinix.PC.ColorDepth";
            _helpId = _testId;

            _defaultDescription = null;
            _defaultRecommendation = null;
            _groupName = TestGroups.DalrinixPrerequisiteHardwareTestGroup.TestGroupName;
            IsHelpAvailable = false;
        }

        protected override void GetValue()
        {
            // Starts at the passing value and is replaced only below the minimum: 24 bits per
            // pixel gives "LessThan32BitDisplay" and then a Warning status.
            RawValue = "32BitDisplayOrOver";

            _bitsPerPixel = Screen.PrimaryScreen.BitsPerPixel;

            _description = _bitsPerPixel.ToString(CultureInfo.InvariantCulture) + "-bit per pixel";

            if (_bitsPerPixel < MinimumColorDepth)
            {
                // This condition results in a warning.
                RawValue = "LessThan32BitDisplay";
            }
        }

        protected override void ProcessValue()
        {
            // Both outcomes share one result id and differ only in status.
            _resultID = "DALRINIX.DisplayColorDepth.default";
            _status = _bitsPerPixel >= MinimumColorDepth ? TestStatus.Success : TestStatus.Warning;
            _recommendation = "Minimum Color Depth: 32-bit per pixel";
        }
    }
}
