using System;
using System.Windows.Input;

namespace Shoozla
{
	/// <summary>
	/// A command whose sole purpose is to 
	/// relay its functionality to other
	/// objects by invoking delegates. The
	/// default return value for the CanExecute
	/// method is 'true'.
	/// </summary>
	public class RelayCommand : ICommand
	{
		#region Fields

		readonly Action<object>	_execute;
		readonly Predicate<object> _canExecute;

		#endregion // Fields

		#region Constructors

			/// <summary>
			/// Initializes a new instance of <see cref="RelayCommand"/>.
			/// </summary>
		public RelayCommand(Action<object> execute)
				: this(execute, null)
		{ }

			/// <summary>
			/// Initializes a new instance of <see cref="RelayCommand"/>.
			/// </summary>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
				if (execute == null)
						throw new ArgumentNullException("execute");

				_execute = execute;
				_canExecute = canExecute;
		}

		#endregion // Constructors

		#region ICommand Members

		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
				return _canExecute == null ? true : _canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
				add { CommandManager.RequerySuggested += value; }
				remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
				_execute(parameter);
		}

		#endregion // ICommand Members
	}
}
