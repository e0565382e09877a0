namespace CyvaVio.Desktop.SDK.UI.ViewModel
{
    /// <summary>
    /// Data context of a group box's collapse toggle: checking the toggle collapses the group box.
    /// </summary>
    internal class GroupBoxCollapseButtonViewModel
    {
        private readonly GroupBox _groupBox;

        public GroupBoxCollapseButtonViewModel(GroupBox groupBox)
        {
            _groupBox = groupBox;
        }

        public bool IsCollapsed
        {
            get { return _groupBox.IsCollapsed; }
            set { _groupBox.SetIsCollapsedCurrentValue(value); }
        }
    }
}
