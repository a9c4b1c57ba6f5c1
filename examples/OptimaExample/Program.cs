using System;
using CloudStairsClientConfigUi.Commands;
using Optima.Domain;
using Optima.Infrastructure.Commands;
using Optima.Infrastructure.Wpf;

// Does the configuration UI's part: fills the Optima connection view model, runs the
// test-connection command and prints what it reports, then prints the connection string.
var viewModel = new OptimaConnectionViewModel
{
    ErpCompanyName = "DemoCompany",
    ErpUserName = "ADMIN",
    ErpUserPassword = "secret",
    SqlServerName = @"sql01\OPTIMA",
    SqlServerUser = "sa",
    SqlServerPassword = "sql-secret",
    SqlCfgDataBase = "CDN_KNF_Konfiguracja",
    IsKasaBankAvailable = true,
    IsHandelAvailable = true
};

new TestErpConnectionProcessCommand(new CommandBasicArgs<OptimaConnectionViewModel>(viewModel, message => Console.WriteLine("test connection: " + message))).Execute();

Console.WriteLine("connection string: " + new OptimaTestConnection().GetConnectionString(
    viewModel.ErpCompanyName, viewModel.ErpUserName, viewModel.ErpUserPassword,
    viewModel.IsKasaBankAvailable, viewModel.IsKasaBankPlusAvailable, viewModel.IsHandelAvailable, viewModel.IsHandelPlusAvailable,
    viewModel.SqlServerName, viewModel.SqlServerUser, viewModel.SqlServerPassword, viewModel.SqlCfgDataBase));
