namespace Optima.Infrastructure.Commands
{
	using CloudStairsClientConfigUi.Commands;
	using Optima.Infrastructure.Wpf;
	using Optima.Resources;
	
	/// <summary>
	/// Перечень сервисов для успешного соединения
	/// </summary>
	class TestErpConnectionProcessCommand : CompoundCommand<OptimaConnectionViewModel>
	{
		#region Constructors

		/// <summary>
		/// Wraps a single TestErpConnectionCommand; the success message is
		/// Strings.SuccessfulConnectToOptima and the argument passed as null is left unset.
		/// </summary>
		public TestErpConnectionProcessCommand(CommandBasicArgs<OptimaConnectionViewModel> basicArgs)
			: base(basicArgs, Strings.SuccessfulConnectToOptima, null,
				  // Сервис определяющий наличие соединения с выбранным сервером SQL и пользователя.
				  new TestErpConnectionCommand(basicArgs))
		{
		}

		#endregion
	}
}
