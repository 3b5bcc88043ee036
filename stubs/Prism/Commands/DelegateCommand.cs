// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter; it can always execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> mExecute;

        public DelegateCommand(Action<T> executeMethod)
        {
            mExecute = executeMethod;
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
            mExecute((T)parameter);
        }
    }
}
