using System;
using System.Windows.Input;

namespace CyvaVio.Desktop.SDK.UI.Tools
{
    /// <summary>
    /// Command that runs an action. It can always execute, so CanExecuteChanged is never raised.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
