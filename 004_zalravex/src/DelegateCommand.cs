/*
 * Adapts delegates to WPF's ICommand so a view can bind a command. One constructor takes a
 * parameterless action and the other takes an action that receives the command parameter. Both
 * share a canExecute predicate that ignores the parameter.
 */
using System;
using System.Windows.Input;

namespace zalravex
{

    public class DelegateCommand : ICommand
    {
        private Action execute;
        private Action<Object> executeWithParams;
        private Func<bool> canExecute;

        public bool CanExecute(object parameter)
        {
            return this.canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF's CommandManager raises RequerySuggested on input and focus changes, so handlers
            // are forwarded there and never stored here.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (this.execute != null)
            {
                this.execute();
            }
            else
            {
                this.executeWithParams(parameter);
            }
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.executeWithParams = null;
            this.canExecute = canExecute;
        }

        public DelegateCommand(Action<Object> execute, Func<bool> canExecute)
        {
            this.execute = null;
            this.executeWithParams = execute;
            this.canExecute = canExecute;
        }
    }
}
