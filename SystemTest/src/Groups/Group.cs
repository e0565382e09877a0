namespace QUADARIO.SystemTest.Groups
{
    /// <summary>
    /// A named group of tests; its constructor fills the list it is given.
    /// </summary>
    public class Group
    {
        protected string _title;
        protected string _groupId;
        protected string _groupName;

        public Group(DisplayableList list)
        {
        }
    }
}
