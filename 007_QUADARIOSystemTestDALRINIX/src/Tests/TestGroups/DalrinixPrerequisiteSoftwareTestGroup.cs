/*
 * Prerequisite software sub-group of DALRINIX. It sets its own title and ids, nests under the
 * DALRINIX group id, and appends the operating-system, write-privilege and user-language tests.
 */
using QUADARIO.SystemTest.DALRINIX.Tests.PrerequisiteSoftware;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    internal class DalrinixPrerequisiteSoftwareTestGroup : DalrinixBaseTestGroup
    {
        public static string GroupId { get { return "#group.DALRINIX.prerequisite.software";  } }
        public static string TestGroupName { get { return "DALRINIX Prerequisites";  } }

        public DalrinixPrerequisiteSoftwareTestGroup(DisplayableList testCaseList) :base(testCaseList)
        {
            _title = TestGroupName;
            // This must match the group id set in DalrinixTest so the group nests under DALRINIX.
            _parentGroupId = "#group.DALRINIX";
            _groupId = GroupId;
            _groupName = TestGroupName;
        }

        /// <summary>
        /// subGroupInfo is ignored; the same three tests are appended in this fixed order on each
        /// call.
        /// </summary>
        public override void AddTestCases(object subGroupInfo = null)
        {
            TestCaseList.Add(new DalrinixSupportedOperatingSystem());   
            TestCaseList.Add(new WritePrivilege());
            TestCaseList.Add(new UserPreferredLanguage());
        }        
    }
}
