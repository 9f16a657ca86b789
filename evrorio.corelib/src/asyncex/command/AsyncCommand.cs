/*
 * Runs an asynchronous delegate as a WPF command that allows one execution at a time and exposes
 * that execution through Execution for binding. ExecuteAsync arms the nested cancel command, wraps
 * the delegate in a NotifyTaskCompletion, and disarms the cancel command when the wrapped task
 * settles; CanExecute stays false in between. Cancellation reaches the delegate through the token
 * handed to it, which CancelCommand signals. The static AsyncCommand class adapts delegates that
 * lack a result, parameter or token to this shape; delegates without a result complete with null.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using evrorio.annotations;
using evrorio.corelib.asyncex.command.abstracts;

namespace evrorio.corelib.asyncex.command
{
    public class AsyncCommand<TResult> : AsyncCommandBase, INotifyPropertyChanged
    {
        [CanBeNull]
        public NotifyTaskCompletion<TResult> Execution
        {
            get
            {
                return _execution;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so bindings to Execution refresh
                // once per run.
                if (_execution != value)
                {
                    _execution = value;
                    RaisePropertyChanged();
                }
            }
        }

        [NotNull]
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
        }

        public AsyncCommand([NotNull] Func<object, CancellationToken, Task<TResult>> command)
        {
            _command = command;
            _cancelCommand = new CancelAsyncCommand();
        }

        public void SafeCancel()
        {
            if (CancelCommand.CanExecute(null))
            {
                CancelCommand.Execute(null);
            }
        }

        /// <summary>
        /// Returns at once when no run is in progress; otherwise waits for the current run's
        /// TaskCompletion.
        /// </summary>
        public async Task SafeExecutionCompletion()
        {
            if (!CanExecute())
            {
                await Execution.TaskCompletion;
            }
        }

        /// <summary>
        /// True before the first run and after each run settles; ExecuteAsync itself does not
        /// consult it.
        /// </summary>
        public override bool CanExecute(object parameter = null)
        {
            return Execution == null || Execution.IsCompleted;
        }

        public override async Task ExecuteAsync(object parameter)
        {
            // Must come first: it replaces a token source that the previous run canceled, and the
            // delegate reads Token while the NotifyTaskCompletion constructor starts it.
            _cancelCommand.NotifyCommandStarting();
            Execution = new NotifyTaskCompletion<TResult>(() => _command(parameter, _cancelCommand.Token));
            RaiseCanExecuteChanged();

            // Awaiting TaskCompletion rather than the task means a faulted or canceled run does
            // not throw here, so the cancel command is always disarmed afterwards.
            await Execution.TaskCompletion;
            _cancelCommand.NotifyCommandFinished();
            RaiseCanExecuteChanged();
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region CancelAsyncCommand

        /// <summary>
        /// Cancel command tied to the current run. It can execute only while a run is in progress
        /// and not yet canceled, and executing it cancels the shared token.
        /// </summary>
        private sealed class CancelAsyncCommand : ICommand
        {
            private CancellationTokenSource _tokenSource = new CancellationTokenSource();
            private bool _commandExecuting;

            public CancellationToken Token
            {
                get { return _tokenSource.Token; }
            }

            public void NotifyCommandStarting()
            {
                _commandExecuting = true;

                // An uncanceled source is reused across runs; only a canceled one is replaced,
                // because a canceled token cannot be reset.
                if (!_tokenSource.IsCancellationRequested) return;
                _tokenSource = new CancellationTokenSource();
                RaiseCanExecuteChanged();
            }

            public void NotifyCommandFinished()
            {
                _commandExecuting = false;
                RaiseCanExecuteChanged();
            }

            private void RaiseCanExecuteChanged()
            {
                CommandManager.InvalidateRequerySuggested();
            }

            bool ICommand.CanExecute(object parameter)
            {
                return _commandExecuting && !_tokenSource.IsCancellationRequested;
            }

            void ICommand.Execute(object parameter)
            {
                _tokenSource.Cancel();
                RaiseCanExecuteChanged();
            }

            /// <summary>
            /// Routed to CommandManager.RequerySuggested, so InvalidateRequerySuggested makes WPF
            /// re-query every command, not only this one.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }

        #endregion

        [NotNull] private readonly Func<object, CancellationToken, Task<TResult>> _command;
        [CanBeNull] private NotifyTaskCompletion<TResult> _execution;
        [NotNull] private readonly CancelAsyncCommand _cancelCommand;
    }

    public static class AsyncCommand
    {
        /// <summary>
        /// Each adapter discards the parameter or token it does not need; adapters for result-less
        /// delegates complete with null, and generic ones forward the delegate's result.
        /// </summary>
        public static AsyncCommand<object> Create([NotNull] Func<Task> command)
        {
            return new AsyncCommand<object>(async (_, __) => { await command(); return null; });
        }

        public static AsyncCommand<object> Create([NotNull] Func<CancellationToken, Task> command)
        {
            return new AsyncCommand<object>(async (_, token) => { await command(token); return null; });
        }

        public static AsyncCommand<object> Create([NotNull] Func<object, CancellationToken, Task> command)
        {
            return new AsyncCommand<object>(async (parameter, token) => { await command(parameter, token); return null; });
        }

        public static AsyncCommand<TResult> Create<TResult>([NotNull] Func<Task<TResult>> command)
        {
            return new AsyncCommand<TResult>((parameter, _) => command());
        }

        public static AsyncCommand<TResult> Create<TResult>([NotNull] Func<CancellationToken, Task<TResult>> command)
        {
            return new AsyncCommand<TResult>((parameter, token) => command(token));
        }

        public static AsyncCommand<TResult> Create<TResult>([NotNull] Func<object, CancellationToken, Task<TResult>> command)
        {
            return new AsyncCommand<TResult>(command);
        }
    }
}
