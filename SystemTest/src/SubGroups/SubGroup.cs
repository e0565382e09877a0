using QUADARIO.SystemTest.Groups;

namespace QUADARIO.SystemTest.SubGroups
{
    /// <summary>
    /// A group nested under the group whose id is in _parentGroupId.
    /// </summary>
    public class SubGroup : Group
    {
        protected string _parentGroupId;

        public SubGroup(DisplayableList list) : base(list)
        {
        }
    }
}
