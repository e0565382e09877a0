using QUADARIO.SystemTest.SubGroups;

namespace QUADARIO.SystemTest.DALRINIX.Tests.TestGroups
{
    /// <summary>
    /// Base for every DALRINIX group: subclasses fill the shared list passed to the constructor.
    /// </summary>
    public abstract class DalrinixBaseTestGroup : SubGroup
    {
        protected DisplayableList TestCaseList;

        public abstract void AddTestCases(object subGroupInfo = null);

        protected DalrinixBaseTestGroup(DisplayableList testCaseList) : base(testCaseList)
        {
            // Kept so AddTestCases appends to the same list the base SubGroup was given.
            TestCaseList = testCaseList;
        }
    }
}
