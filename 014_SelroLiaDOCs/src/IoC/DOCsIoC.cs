using System;

namespace SelroLia.DOCs.IoC
{
	/// <summary>
	/// Process-wide service provider (Microsoft.Extensions.DependencyInjection or any other
	/// IServiceProvider) set once at start-up by the program.
	/// </summary>
	public static class DOCsIoC
	{
		private static IServiceProvider _serviceProvider;

		public static void ConfigureServices(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
		}

		/// <summary>
		/// The registered service of type T. Throws InvalidOperationException when no provider is
		/// configured or T is not registered.
		/// </summary>
		public static T GetRequired<T>()
		{
			if (_serviceProvider == null)
				throw new InvalidOperationException($"{nameof(DOCsIoC)}: services are not configured");

			var service = _serviceProvider.GetService(typeof(T));

			if (service == null)
				throw new InvalidOperationException($"{nameof(DOCsIoC)}: no service of type '{typeof(T)}' is registered");

			return (T)service;
		}
	}
}
