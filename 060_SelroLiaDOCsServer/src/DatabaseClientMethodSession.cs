/*
 * Wraps one client-invoked server method in a database session that can be built from a server
 * call context or from an explicit method name and parameters. When session data is supplied, it
 * also creates telemetry for the request. The Database property opens a gateway the first time it
 * is read if the base session holds none. Dispose releases the telemetry and only the gateway this
 * class opened.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Profiler;
using SelroLia.DOCs.Server.Telemetry;

namespace SelroLia.DOCs.Server
{
	internal class DatabaseClientMethodSession : DatabaseMethodSession
	{
		private readonly ServerTelemetry _telemetry;
		/// <summary>
		/// Set only when this class opened the gateway itself, so Dispose can tell its own
		/// connection from one the base already held.
		/// </summary>
		private DatabaseGateway _createdDatabaseGateway;

		public DatabaseClientMethodSession(ServerCallContext context)
			: this( null, context.OperationName, context.GetOperationParameters() )
		{
		}

		public DatabaseClientMethodSession(ClientSessionData sessionData, ServerCallContext context)
			: this( sessionData, context.OperationName, context.GetOperationParameters() )
		{
			if( sessionData != null && context != null )
			{
				// Copies the call's timeout onto the session data given to this constructor.
				sessionData.OperationTimeout = context.OperationTimeout;
			}
		}

		public DatabaseClientMethodSession(string appServerMethodName, params object[] parameters)
			: this( null, appServerMethodName, parameters )
		{
		}

		public DatabaseClientMethodSession(int clientViewId, string appServerMethodName, params object[] parameters)
			: base( null, clientViewId, appServerMethodName, parameters )
		{
		}

		public DatabaseClientMethodSession(ClientSessionData sessionData, string appServerMethodName, params object[] parameters)
			: base( null, sessionData?.ClientViewId ?? 0, appServerMethodName, parameters )
		{
			if( sessionData != null )
			{
				// Reading Database here opens a gateway if the base session has none yet.
				_telemetry = new ServerTelemetry( CurrentRequestId.ToString(), appServerMethodName, sessionData, Database );
			}
		}

		/// <summary>
		/// Шлюз подключения к базе данных
		/// </summary>
		public override DatabaseGateway Database
		{
			get
			{
				if( base.Database != null )
				{
					return base.Database;
				}

				// Stored in both the field and the base, so later reads return the same gateway
				// and Dispose can release it.
				_createdDatabaseGateway = ApplicationServerService.CreateDatabaseConnection();
				base.Database = _createdDatabaseGateway;

				return _createdDatabaseGateway;
			}
		}

		public SessionContext CreateContext( ClientSessionData session )
		{
			return new ServerSessionContext( this, session );
		}

		public override void SetProfilerRequestData( MethodParameters request )
		{
			// The base call runs first, so telemetry gets RequestInfo as it stands after that
			// call.
			base.SetProfilerRequestData( request );

			_telemetry?.AddAttributes( RequestInfo );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				_telemetry?.Dispose();

				// A gateway held by the base but not opened here is left for the base to handle.
				if( _createdDatabaseGateway != null )
				{
					_createdDatabaseGateway.Dispose();
					// Clearing the field makes a repeated Dispose skip this gateway.
					_createdDatabaseGateway = null;
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Признак того, что нужно собирать данные для профилирования
		/// </summary>
		public override bool CanPushRequestsInfo =>  ProfilerServerImpl.HasConnectedProfilers;
	}
}
