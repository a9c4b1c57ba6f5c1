namespace Optima.Domain
{
	using CloudStairsDomainSystemsCommon.Domain;
	using Infrastructure.Wpf;
	using Resources;
	/// <summary>
	/// Перечень свойств (полей), по которым определяются требования обязательного заполнения
	/// реквизитов подключения эндпоинта к ERP-системе в зависимости от выбранной ERP-системы.
	/// </summary>
	class OptimaConnectionDataProperties : ConnectionDataProperties<OptimaConnectionViewModel>
	{
		#region Constructors

		/// <summary>
		/// Property names are passed as strings, so they must match the view-model property names
		/// exactly, or the required-field checks will not find them.
		/// </summary>
		public OptimaConnectionDataProperties()
			: base("ErpCompanyName", "ErpUserName", "ErpUserPassword", "ErpConnectionString", "ErpDbName", "SqlServerName", "SqlServerUser", "SqlServerPassword", "SqlCfgDataBase")
		{
		}

		#endregion
	}
}
