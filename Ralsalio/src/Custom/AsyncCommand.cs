/*
 * Wraps an async delegate as a command that refuses to start again while a run is in flight.
 * CanExecute is false while the busy flag is set. ExecuteAsync sets the flag around the awaited
 * delegate, clears it, then raises CanExecuteChanged. The ICommand Execute path starts
 * ExecuteAsync without awaiting it and passes any exception to the optional error handler.
 */
using System;
using System.Threading.Tasks;

namespace Ralsalio.Custom
{
    public class AsyncCommand : IAsyncCommand
    {
        /// <summary>
        /// Set only while the delegate is awaited; the finally block clears it even when the
        /// delegate throws.
        /// </summary>
        bool _isExecuting;
        readonly Func<Task> _execute;
        readonly Func<bool> _canExecute;
        readonly IErrorHandler _errorHandler;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(
            Func<Task> execute,
            Func<bool> canExecute = null,
            IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute()
        {
            // With no predicate, the command is enabled whenever it is idle.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    await _execute();
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            // Raised whether or not the delegate ran, so bound controls re-query after every
            // attempt.
            RaiseCanExecuteChanged();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Explicit implementations

        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void System.Windows.Input.ICommand.Execute(object parameter)
        {
            ExecuteAsync().FireAndForgetSafeAsync(_errorHandler);
        }

        #endregion
    }
}
