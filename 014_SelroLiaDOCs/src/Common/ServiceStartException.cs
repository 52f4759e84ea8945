using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Thrown when a service does not reach the running state after a start request. The setup
	/// programs report it themselves and roll the setup back.
	/// </summary>
	[Serializable]
	public class ServiceStartException : Exception
	{
		public ServiceStartException(string serviceName, string message, Exception innerException = null)
			: base(message, innerException)
		{
			ServiceName = serviceName;
		}

		public string ServiceName { get; }
	}
}
