namespace CloudStairsClientConfigUi.Commands
{
	using System;

	/// <summary>
	/// What a command of the configuration UI works on, and how it shows a message to the user.
	/// </summary>
	public class CommandBasicArgs<T>
	{
		public CommandBasicArgs(T viewModel, Action<string> showMessage)
		{
			ViewModel = viewModel;
			ShowMessage = showMessage;
		}

		public T ViewModel { get; }
		public Action<string> ShowMessage { get; }
	}

	/// <summary>
	/// A command on a view model; it throws when it fails.
	/// </summary>
	public abstract class Command<T>
	{
		protected Command(CommandBasicArgs<T> basicArgs)
		{
			BasicArgs = basicArgs;
		}

		protected CommandBasicArgs<T> BasicArgs { get; }

		public abstract void Execute();
	}

	/// <summary>
	/// Runs its commands in order and shows the success message when all succeed; at the first
	/// failure it stops and shows the failure message, or the failure's own message when none is
	/// given.
	/// </summary>
	public class CompoundCommand<T> : Command<T>
	{
		private readonly string _successMessage;
		private readonly string _failureMessage;
		private readonly Command<T>[] _commands;

		public CompoundCommand(CommandBasicArgs<T> basicArgs, string successMessage, string failureMessage, params Command<T>[] commands)
			: base(basicArgs)
		{
			_successMessage = successMessage;
			_failureMessage = failureMessage;
			_commands = commands;
		}

		public override void Execute()
		{
			try
			{
				foreach (var command in _commands)
					command.Execute();
			}
			catch (Exception ex)
			{
				BasicArgs.ShowMessage(_failureMessage ?? ex.Message);
				return;
			}
			BasicArgs.ShowMessage(_successMessage);
		}
	}
}
