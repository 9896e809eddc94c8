/*
 * Maps the weakly held delegates kept by RelayCommandBase onto the command operations, both in a
 * parameterless form and in a form taking a parameter of type T. Each operation reads the
 * WeakReference and does nothing once the target is no longer alive; CanExecute reports false in
 * that case. Otherwise it dispatches by the delegate's actual type, so either a synchronous Action
 * or an asynchronous Func returning Task can back the same command. Execute invokes the delegate
 * without waiting on any returned task, while ExecuteTask hands that task back so callers can
 * await it.
 */
using System;
using System.Threading.Tasks;

using LorsaRa.Common;


namespace LorsaRa.Common.MVVM
{
    public class RelayCommand :
        RelayCommandBase
    {
        #region Construction
        public RelayCommand(Action execute, Func<bool> canExecute, string text, string name, string description)
            :base(execute, canExecute, text, name, description)
        {
        }
        public RelayCommand(Func<Task> execute, Func<bool> canExecute, string text, string name, string description)
            : base(execute, canExecute, text, name, description)
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// With no predicate supplied the command is always executable; with one supplied but
        /// already collected it reports false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var canExecute = CanExecuteHandler;
            if (canExecute != null)

                return canExecute.IsAlive && (canExecute.Target as Func<bool>).Invoke();

            return true;
        }
        public override void Execute(object parameter)
        {
            WeakReference execute = ExecuteHandler;

            if (execute.IsAlive)
            {
                if (execute.Target is Action)
                    (execute.Target as Action).Invoke();
                else
                if (execute.Target is Func<Task>)
                    (execute.Target as Func<Task>).Invoke();
            }
        }

        /// <summary>
        /// An asynchronous handler's task is returned as is. A synchronous handler runs to
        /// completion here and a completed task is returned, as it also is when the handler has
        /// been collected.
        /// </summary>
        public override Task ExecuteTask(object parameter)
        {
            WeakReference execute = ExecuteHandler;

            if (execute.IsAlive)
            {
                if (execute.Target is Func<Task>)
                    return (execute.Target as Func<Task>).Invoke();
                else
                {
                    if (execute.Target is Action)
                        (execute.Target as Action).Invoke();
                }
            }

            return Task.CompletedTask;
        }
        #endregion
    }

    public class RelayCommand<T> : RelayCommandBase
    {
        #region Construction
        public RelayCommand(Action<T> execute, Predicate<T> canExecute , string text, string name, string description)
            :base(execute, canExecute, text, name, description)
        {
        }

        public RelayCommand(Func<T, Task> execute, Predicate<T> canExecute, string text, string name, string description)
            : base(execute, canExecute, text, name, description)
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// A parameter that is not a T, including null, reaches the predicate as default(T); for
        /// example, a RelayCommand&lt;int&gt; asked with the string "5" evaluates its predicate
        /// with 0.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            // Check bypass in case handler is null
                var canExecute = CanExecuteHandler;
            if (canExecute != null)
                return canExecute.IsAlive && (canExecute.Target as Predicate<T>).Invoke((parameter is T) ? (T)parameter : default(T));

            return true;
        }
        /// <summary>
        /// Uses the same parameter conversion as CanExecute, so the handler receives default(T) for
        /// a mistyped or null parameter.
        /// </summary>
        public override void Execute(object parameter)
        {
            WeakReference execute = ExecuteHandler;

            if (execute.IsAlive)
            {
                if (execute.Target is Action<T>)
                    (execute.Target as Action<T>).Invoke((parameter is T) ? (T)parameter : default(T));
                else
                if (execute.Target is Func<T,Task>)
                    (execute.Target as Func<T,Task>).Invoke((parameter is T) ? (T)parameter : default(T));
            }
        }

        public override Task ExecuteTask(object parameter)
        {
            WeakReference execute = ExecuteHandler;

            if (execute.IsAlive)
            {
                if (execute.Target is Func<T, Task>)
                    return (execute.Target as Func<T, Task>).Invoke((parameter is T) ? (T)parameter : default(T));
                else
                {
                    if (execute.Target is Action<T>)
                        (execute.Target as Action<T>).Invoke((parameter is T) ? (T)parameter : default(T));
                }
            }

            return Task.CompletedTask;
        }
        #endregion

    }
}
