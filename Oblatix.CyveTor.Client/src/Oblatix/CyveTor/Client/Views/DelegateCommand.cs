using System;
using System.Windows.Input;

namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>
    /// A command that runs the given action.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The command is always enabled, and Execute ignores its parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
