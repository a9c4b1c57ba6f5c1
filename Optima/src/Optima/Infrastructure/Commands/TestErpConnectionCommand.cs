namespace Optima.Infrastructure.Commands
{
	using System;
	using CloudStairsClientConfigUi.Commands;
	using Optima.Domain;
	using Optima.Infrastructure.Wpf;
	using Optima.Resources;

	/// <summary>
	/// Tests the connection to Optima with the view model's company, user, password and modules;
	/// throws when the connection is not made.
	/// </summary>
	class TestErpConnectionCommand : Command<OptimaConnectionViewModel>
	{
		public TestErpConnectionCommand(CommandBasicArgs<OptimaConnectionViewModel> basicArgs)
			: base(basicArgs)
		{
		}

		public override void Execute()
		{
			var vm = BasicArgs.ViewModel;
			if (!new OptimaTestConnection().TestConnection(vm.ErpCompanyName, vm.ErpUserName, vm.ErpUserPassword, vm.IsKasaBankAvailable, vm.IsKasaBankPlusAvailable, vm.IsHandelAvailable, vm.IsHandelPlusAvailable))
				throw new ApplicationException(Strings.FailedConnectToOptima);
		}
	}
}
