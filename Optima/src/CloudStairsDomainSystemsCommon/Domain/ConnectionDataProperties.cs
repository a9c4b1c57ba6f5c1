namespace CloudStairsDomainSystemsCommon.Domain
{
	using System.Collections.Generic;

	/// <summary>
	/// The names of the view-model properties of type T that must be filled to connect to an ERP.
	/// </summary>
	public class ConnectionDataProperties<T>
	{
		public ConnectionDataProperties(params string[] propertyNames)
		{
			PropertyNames = propertyNames;
		}

		public IReadOnlyList<string> PropertyNames { get; }
	}
}
