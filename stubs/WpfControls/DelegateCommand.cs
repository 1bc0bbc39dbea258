// Stand-in for the command class of the host's WPF control library (Ixvatro.Windows.Controls),
// which is not here.
using System;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Command
{
    /// <summary>
    /// A command that runs an action and can always run.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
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
