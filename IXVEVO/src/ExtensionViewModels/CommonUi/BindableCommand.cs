using System;
using System.Windows.Input;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Command whose can-run state is cached; the predicate runs only at construction and in
    /// RaiseCanExecuteChanged, so bindings see a stale value until that method is called.
    /// </summary>
    public class BindableCommand : ICommand
    {
        /// <summary>
        /// Represents the handler to execute when this <see cref="ICommand"/> is executed.
        /// </summary>
        private readonly Action _handler;

        /// <summary>
        /// Represents the predicate used to determine if this <see cref="ICommand"/> can execute.
        /// </summary>
        private readonly Func<bool> _canExecutePredicate;

        /// <summary>
        /// Whether or not this command is executable.
        /// </summary>
        private bool _canExecute;

        /// <summary>
        /// Sets whether or not the command can execute.
        /// </summary>
        public BindableCommand(Action handler, Func<bool> canExecutePredicate = null)
        {
            _handler = handler;
            _canExecutePredicate = canExecutePredicate;
            // With no predicate the command is always executable.
            _canExecute = _canExecutePredicate?.Invoke() ?? true;
        }

        /// <summary>
        /// Determines whether or not this <see cref="ICommand"/> can be executed given its current state.
        /// </summary>
        /// <param name="parameter">Unused.</param>
        public bool CanExecute(object parameter)
        {
            // Returns the cached value without re-running the predicate.
            return _canExecute;
        }

        /// <summary>
        /// Executes the associated action.
        /// </summary>
        /// <param name="parameter">Unused.</param>
        public void Execute(object parameter)
        {
            // Execute does not consult CanExecute, so a direct call runs the handler even while
            // the command is disabled; a null handler makes this a no-op.
            _handler?.Invoke();
        }

        /// <summary>
        /// Raised when whether or not the command can execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// To be called to cause the Bindings to be re-evaluted against the can execute action.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            bool canExecute = _canExecutePredicate?.Invoke() ?? true;

            // The event fires only on a real change, so repeated calls with an unchanged predicate
            // result raise nothing.
            if (_canExecute != canExecute)
            {
                _canExecute = canExecute;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Typed variant: unlike the non-generic command, the predicate is re-evaluated on every
    /// CanExecute call with the supplied parameter.
    /// </summary>
    public class BindableCommand<T> : ICommand
    {
        /// <summary>
        /// Represents the handler to execute when this <see cref="ICommand"/> is executed.
        /// </summary>
        private readonly Action<T> _handler;

        /// <summary>
        /// Represents the predicate used to determine if this <see cref="ICommand"/> can execute.
        /// </summary>
        private readonly Func<T, bool> _canExecutePredicate;

        /// <summary>
        /// Whether or not this command is executable.
        /// </summary>
        private bool _canExecute;

        /// <summary>
        /// Sets whether or not the command can execute.
        /// </summary>
        public BindableCommand(Action<T> handler, Func<T, bool> canExecutePredicate = null)
        {
            _handler = handler;
            _canExecutePredicate = canExecutePredicate;
            // The initial state is computed against default(T), e.g. 0 for int or null for a
            // reference type, not against any real parameter.
            _canExecute = _canExecutePredicate?.Invoke(default(T)) ?? true;
        }

        /// <summary>
        /// Determines whether or not this <see cref="ICommand"/> can be executed given its current state.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public bool CanExecute(object parameter)
        {
            var canExecute = false;
            // A null parameter is treated as default(T); a non-null parameter of another type
            // leaves canExecute false.
            if (parameter == null)
            {
                canExecute = _canExecutePredicate?.Invoke(default(T)) ?? true;
            }
            else if (parameter is T)
            {
                canExecute = _canExecutePredicate?.Invoke((T)parameter) ?? true;
            }

            // CanExecute raises CanExecuteChanged itself when the result flips; a listener that
            // calls CanExecute again with the same parameter gets an unchanged value, so the event
            // does not fire again.
            if (canExecute != _canExecute)
            {
                _canExecute = canExecute;
                RaiseCanExecuteChanged();
            }

            return _canExecute;
        }

        /// <summary>
        /// Executes the associated action.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            // Execute re-checks CanExecute, which can itself raise CanExecuteChanged before the
            // handler runs.
            if (CanExecute(parameter) && _handler != null)
            {
                if (parameter == null)
                {
                    _handler?.Invoke(default(T));
                    return;
                }

                _handler?.Invoke((T)parameter);
            }
        }

        /// <summary>
        /// Raised when whether or not the command can execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// To be called to cause the Bindings to be re-evaluted against the can execute action.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Always raises, with no comparison, unlike the non-generic version.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
