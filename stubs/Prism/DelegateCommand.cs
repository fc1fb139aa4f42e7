// Stand-in for Prism's DelegateCommand and DelegateCommand<T>: an ICommand that runs a delegate.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(T parameter) => _execute(parameter);

        /// <summary>
        /// A parameter of another type runs with default here, where Prism's cast throws.
        /// </summary>
        void ICommand.Execute(object parameter) => Execute(parameter is T value ? value : default);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(_ => execute())
        {
        }

        public void Execute() => Execute(null);
    }
}
