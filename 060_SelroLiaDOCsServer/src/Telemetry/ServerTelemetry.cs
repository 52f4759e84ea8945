using System.Diagnostics;

using NLog;

using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Server.Telemetry
{
	/// <summary>
	/// Телеметрия вызова метода сервера приложений: время выполнения и атрибуты запроса,
	/// записываемые в журнал при завершении вызова.
	/// </summary>
	internal sealed class ServerTelemetry : IDisposable
	{
		private static readonly Logger Log = LogManager.GetLogger("SelroLia.DOCs.Server.Telemetry");

		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
		private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
		private bool _disposed;

		public ServerTelemetry(string requestId, string methodName, ClientSessionData sessionData, DatabaseGateway database)
		{
			RequestId = requestId;
			MethodName = methodName;
			_attributes["user.id"] = sessionData?.UserId;
			_attributes["client.view"] = sessionData?.ClientViewId;
			_attributes["client.address"] = sessionData?.IpAddress;
			_attributes["db.server"] = database?.DatabaseServer;
		}

		public string RequestId { get; }

		public string MethodName { get; }

		public IReadOnlyDictionary<string, object> Attributes => _attributes;

		/// <summary>
		/// Добавляет атрибуты запроса профилировщика (имя, число запросов к БД).
		/// </summary>
		public void AddAttributes(RequestInfo request)
		{
			if (request == null)
				return;

			_attributes["request.name"] = request.Name;
			_attributes["request.queries"] = request.Queries?.Count ?? 0;
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			_stopwatch.Stop();

			if (Log.IsTraceEnabled)
			{
				Log.Trace("{0} [{1}] {2} ms; {3}", MethodName, RequestId, _stopwatch.ElapsedMilliseconds,
					string.Join(", ", _attributes.Select(a => a.Key + "=" + a.Value)));
			}
		}
	}
}
