/*
 * Wraps delegates as a WPF ICommand. Execute runs the action, and CanExecute asks the optional
 * predicate. CanExecuteChanged hooks CommandManager.RequerySuggested, so WPF asks for the state
 * again on its own.
 */
using System;
using System.Windows.Input;

namespace Cyleto
{
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Func<object, bool> _canExecute;

		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		/// <summary>
		/// With no predicate, the command is always enabled.
		/// </summary>
		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

		public void Execute(object parameter) => _execute(parameter);

		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}
	}
}
