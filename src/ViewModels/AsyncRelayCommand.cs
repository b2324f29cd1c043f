/*
 * Wraps an asynchronous delegate as a WPF command; the parameterless constructor adapts its
 * delegates to the parameter form, so every call goes through _execute and _canExecute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LordeVio.ViewModels
{
    /// <summary>
    /// A command that runs an asynchronous delegate, with or without the command parameter.
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<object?, Task> _execute;
        private readonly Func<object?, bool>? _canExecute;

        /// <summary>
        /// The command parameter is dropped; a null canExecute stays null, so CanExecute then
        /// returns true.
        /// </summary>
        public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        public AsyncRelayCommand(Func<object?, Task> execute, Func<object?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks CanExecute again whenever CommandManager raises RequerySuggested, for example
        /// after input or a focus change.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        /// <summary>
        /// Execute returns to its caller at the delegate's first unfinished await, without waiting
        /// for the task to end.
        /// </summary>
        public async void Execute(object? parameter) => await _execute(parameter);
    }
}
