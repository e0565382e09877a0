/*
 * Prerequisite-hardware sub-group that fills the shared test list with the fixed set of CPU,
 * memory, video, disk, display and PC-identity tests. The order of the Add calls is the order in
 * which the tests enter the list. DalrinixPhysicalMemory and the other tests refer back to this
 * class's static GroupId and TestGroupName for their own group fields.
 */
using QUADARIO.SystemTest.Core.Dalrinix;

using QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteHardware;
using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    public class DalrinixPrerequisiteHardwareTestGroup : DalrinixBaseTestGroup
    {
        public static string GroupId
        {
            get { return "#group.DALRINIX.prerequisite.hardware"; }
        }

        public static string TestGroupName
        {
            get
            {
                return "DALRINIX Prerequisites";
            }
        }

        public DalrinixPrerequisiteHardwareTestGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            _title = TestGroupName;
            _parentGroupId = "#group.DALRINIX";
            _groupId = GroupId;
            _groupName = TestGroupName;
        }

        /// <summary>
        /// subGroupInfo is ignored; eleven tests are added on each call, so calling it again
        /// duplicates them in the shared list.
        /// </summary>
        public override void AddTestCases(object subGroupInfo = null)
        {
            TestCaseList.Add(new DalrinixCpuDescription());
            TestCaseList.Add(new DalrinixCpuType());
            TestCaseList.Add(new DalrinixPhysicalMemory());
            TestCaseList.Add(new DalrinixVideoAdapter());

            // harddisk space
            TestCaseList.Add(new DalrinixHardiskSpace());

            // The display tests are added together: colour depth, overall resolution, screen
            // count, then per-screen resolution.
            TestCaseList.Add(new DalrinixDisplayColorDepth());
            TestCaseList.Add(new DalrinixScreenResolution());
            TestCaseList.Add(new DalrinixScreenCount());
            TestCaseList.Add(new DalrinixIndividualScreenResolution());
            
            TestCaseList.Add(new DalrinixPcManufacturer());
            TestCaseList.Add(new DalrinixPcModel());
        }
    }
}
