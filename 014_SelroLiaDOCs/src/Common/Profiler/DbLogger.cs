/*
 * Writes rows to a database through an implementation type that the static constructor looks up
 * once in an additional assembly. Any failure during that lookup is swallowed and leaves the type
 * null. Synchronous writes call the implementation directly, while the async variants queue the
 * same call on a dedicated thread that is created on first use. Dispose disposes only that thread
 * executor.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Common.Profiler
{
	public sealed class DbLogger : IDisposable
	{
		private static readonly Type _loggerType;

		static DbLogger()
		{
			try
			{
				var loader = new AssemblyLoader(AdditionalAssemblies.SqlMapper);

				_loggerType = loader.GetInterfaceInAssembly<IDbLoggerImpl>(false);
			}
			catch
			{
			}
		}

		private readonly IDbLoggerImpl _logger;

		private DedicatedThreadExecutor _threadExecutor;
		private DedicatedThreadExecutor ThreadExecutor
		{
			get => _threadExecutor ?? (_threadExecutor = new DedicatedThreadExecutor("Database Logger"));
		}

		public DbLogger(string connectionString)
		{
			// The implementation gets the connection string as its single constructor argument,
			// and `as` leaves _logger null when the created object is not an IDbLoggerImpl.
			_logger = Activator.CreateInstance(_loggerType, connectionString) as IDbLoggerImpl;
		}

		public void Write(string table, Dictionary<string, object> fieldValues)
		{
			_logger.Write(table, fieldValues);
		}

		public void WriteAsync(string table, Dictionary<string, object> fieldValues)
		{
			ThreadExecutor.Add(() => _logger.Write(table, fieldValues));
		}

		public void Write(DynamicDataTable fieldValues)
		{
			_logger.Write(fieldValues);
		}

		public void WriteAsync(DynamicDataTable fieldValues)
		{
			ThreadExecutor.Add(() => _logger.Write(fieldValues));
		}

		public void Dispose()
		{
			// Clearing the field means a later WriteAsync builds a fresh executor through the lazy
			// getter.
			_threadExecutor?.Dispose();
			_threadExecutor = null;
		}
	}
}
