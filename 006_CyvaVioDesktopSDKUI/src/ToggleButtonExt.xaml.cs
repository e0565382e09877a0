using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CyvaVio.Desktop.SDK.UI
{
	/// <summary>
	/// Implements a toggle button control that is shown a check mark image.
	/// </summary>
	public partial class ToggleButtonExt : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ToggleButtonExt"/> class.
		/// </summary>
		public ToggleButtonExt()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets a value that represent whether the toggle button is checked
		/// </summary>
		public bool IsChecked
		{
			get
			{
				// An indeterminate (null) toggle state is reported as false.
				return ToggleBt.IsChecked == null ? false : ToggleBt.IsChecked.Value;
			}
			set
			{
				ToggleBt.IsChecked = value;
			}
		}
	}
}
