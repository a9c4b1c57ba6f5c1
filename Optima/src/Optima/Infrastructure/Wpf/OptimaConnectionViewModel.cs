namespace Optima.Infrastructure.Wpf
{
	/// <summary>
	/// The Optima connection fields of the configuration UI, named as OptimaConnectionDataProperties
	/// lists them, and the ERP modules available to the connection test.
	/// </summary>
	public class OptimaConnectionViewModel
	{
		public string ErpCompanyName { get; set; }
		public string ErpUserName { get; set; }
		public string ErpUserPassword { get; set; }
		public string ErpConnectionString { get; set; }
		public string ErpDbName { get; set; }
		public string SqlServerName { get; set; }
		public string SqlServerUser { get; set; }
		public string SqlServerPassword { get; set; }
		public string SqlCfgDataBase { get; set; }

		public bool IsKasaBankAvailable { get; set; }
		public bool IsKasaBankPlusAvailable { get; set; }
		public bool IsHandelAvailable { get; set; }
		public bool IsHandelPlusAvailable { get; set; }
	}
}
