/*
 * Wraps a task so WPF bindings can observe its progress. The state properties all read straight
 * from Task. WatchTaskAsync awaits the task once, swallows any fault, then raises PropertyChanged
 * for the properties whose values have settled. TaskCompletion is what callers await for
 * completion, while Task is the underlying work. The factory constructor runs the factory
 * synchronously up to its first await, so Task is assigned before the constructor returns.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using evrorio.annotations;

namespace evrorio.corelib.asyncex
{
    public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        [NotNull]
        public Task TaskCompletion { get; }

        [NotNull]
        public Task<TResult> Task { get; private set; }

        public TResult Result
        {
            get
            {
                // Returns default instead of reading Task.Result when the task faulted or was
                // canceled, so a binding never throws or blocks here.
                return (Task.Status != TaskStatus.RanToCompletion) ? default(TResult) : Task.Result;
            }
        }

        public TaskStatus Status
        {
            get
            {
                return Task.Status;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return Task.IsCompleted;
            }
        }

        public bool IsNotCompleted
        {
            get
            {
                return !Task.IsCompleted;
            }
        }

        public bool IsSuccessfullyCompleted
        {
            get
            {
                return Task.Status == TaskStatus.RanToCompletion;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return Task.IsCanceled;
            }
        }

        public bool IsFaulted
        {
            get
            {
                return Task.IsFaulted;
            }
        }

        public AggregateException Exception
        {
            get
            {
                return Task.Exception;
            }
        }

        public Exception InnerException
        {
            get
            {
                // Null unless the task faulted; otherwise the first wrapped exception, such as the
                // one a failing factory threw.
                return Exception?.InnerException;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return InnerException?.Message;
            }
        }

        public NotifyTaskCompletion([NotNull] Task<TResult> task)
        {
            this.Task = task;

            // An already completed task is not watched and raises no events; awaiting
            // TaskCompletion then rethrows a fault, whereas the watched path catches it.
            if (task.IsCompleted)
            {
                TaskCompletion = task;
            }
            else
            {
                TaskCompletion = WatchTaskAsync(() => task);
            }
        }

        public NotifyTaskCompletion([NotNull] Func<Task<TResult>> factory)
        {
            TaskCompletion = WatchTaskAsync(factory);
        }

        private async Task WatchTaskAsync([NotNull] Func<Task<TResult>> factory)
        {
            try
            {
                // The factory is called inside the try; an exception it throws is kept in a faulted
                // task, so Task is never null and the error can be read like one from the task.
                this.Task = factory();

                await this.Task;
            }
            catch (Exception ex)
            {
                // When the factory returned a task that then faulted or was canceled, Task is
                // already set and is kept as is.
                this.Task ??= System.Threading.Tasks.Task.FromException<TResult>(ex);
            }

            // Only subscribers attached before completion are notified; if the task finished
            // during construction, no one has subscribed yet and nothing is raised.
            PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler == null)
            {
                return;
            }

            // These three change for every outcome; the branches below raise only the properties
            // that the outcome makes meaningful.
            eventHandler(this, new PropertyChangedEventArgs("Status"));
            eventHandler(this, new PropertyChangedEventArgs("IsCompleted"));
            eventHandler(this, new PropertyChangedEventArgs("IsNotCompleted"));

            if (this.Task.IsCanceled)
            {
                eventHandler(this, new PropertyChangedEventArgs("IsCanceled"));
            }
            else if (this.Task.IsFaulted)
            {
                eventHandler(this, new PropertyChangedEventArgs("IsFaulted"));
                eventHandler(this, new PropertyChangedEventArgs("Exception"));
                eventHandler(this, new PropertyChangedEventArgs("InnerException"));
                eventHandler(this, new PropertyChangedEventArgs("ErrorMessage"));
            }
            else
            {
                eventHandler(this, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                eventHandler(this, new PropertyChangedEventArgs("Result"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
