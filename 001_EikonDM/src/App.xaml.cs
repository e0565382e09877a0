/*
 * Starts the application: the WPF startup handler hands all further control to the shared
 * EikonDMMain instance.
 */
using System.Windows;

namespace EikonDM
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            EikonDMMain.Instance.Start();
        }
    }
}
