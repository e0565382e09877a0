/*
 * Shows the help window, lets a left-button press anywhere on it drag the window, and closes it
 * when Exit is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace EikonInstaller
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            this.InitializeComponent();

            // To allow the user to drag the window.
            MouseLeftButtonDown += delegate { DragMove(); };
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
