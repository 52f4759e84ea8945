using System;
using Autofac;

namespace SelroLia.DOCs.Server.Common
{
	/// <summary>
	/// Holds the process-wide Autofac container of a console tool. Container stays null until
	/// BuildContainer runs.
	/// </summary>
	public static class DI
	{
		public static IContainer Container { get; private set; }

		/// <summary>
		/// Builds the container from the registrations the tool makes; a later call replaces it.
		/// </summary>
		public static void BuildContainer(Func<ContainerBuilder> registerServices)
		{
			if (registerServices == null)
				throw new ArgumentNullException(nameof(registerServices));

			Container = registerServices().Build();
		}
	}
}
