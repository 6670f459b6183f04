// Stand-in for Prism.Commands.DelegateCommand, which no registry here serves.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command over an action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute()
        {
            _execute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }
}
