/*
 * Adapts IAsyncCommand to ICommand. Execute starts ExecuteAsync without its caller waiting for
 * completion, and CanExecuteChanged is tied to CommandManager requeries, which
 * RaiseCanExecuteChanged triggers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using evrorio.corelib.asyncex.command.abstracts;

namespace evrorio.corelib.asyncex.command.abstracts
{
    public abstract class AsyncCommandBase : IAsyncCommand
    {
        public abstract bool CanExecute(object parameter = null);

        public abstract Task ExecuteAsync(object parameter);

        protected void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Being async void, it lets exceptions escaping ExecuteAsync surface on the captured
        /// synchronization context rather than reach the caller.
        /// </summary>
        public async void Execute(object parameter = null)
        {
            await ExecuteAsync(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
