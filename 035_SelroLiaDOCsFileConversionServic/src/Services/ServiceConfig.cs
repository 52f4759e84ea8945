/*
 * Holds the service settings as read-only values fixed at construction, replacing a null server,
 * user, password or service name with an empty string.
 */
namespace SelroLia.DOCs.FileConversionService.Services
{
	internal class ServiceConfig
	{
		public ServiceConfig(string server, string user, string pass, string serviceName, string serviceInstanceName, int conversionTasksPortionSize, int timerIntervalSeconds, int idleTimeoutMinutes)
		{
			Server = server ?? string.Empty;
			User = user ?? string.Empty;
			Pass = pass ?? string.Empty;
			ServiceName = serviceName ?? string.Empty;
			// The instance name is stored as given and may stay null; the numeric settings are
			// kept unchecked, including zero or negative values.
			ServiceInstanceName = serviceInstanceName;
			ConversionTasksPortionSize = conversionTasksPortionSize;
			TimerIntervalSeconds = timerIntervalSeconds;
			IdleTimeoutMinutes = idleTimeoutMinutes;
		}

		public string Server { get; }

		public string User { get; }

		public string Pass { get; }

		public string ServiceName { get; }

		public string ServiceInstanceName { get; }

		public int ConversionTasksPortionSize { get; }

		public int TimerIntervalSeconds { get; }

		public int IdleTimeoutMinutes { get; }
	}
}
