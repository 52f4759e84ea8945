/*
 * Delivers completed request records from the server to connected profiler clients over duplex
 * callbacks. A session calls Register with credentials, and only an administrator gets the client
 * view names and parameter groups back and has the session's callback channel stored in a static
 * dictionary shared by all sessions, keyed by a per-session Guid. OnRequestComplete puts records
 * into a shared static queue and signals an event. A pool thread started by the first registration
 * drains that queue to every callback, and a second one checks each callback once a minute and
 * drops those that fail. Both threads stop when the dictionary empties, and the next registration
 * starts them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.Server.Profiler
{
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://SelroLiaDOCsServer" )]
	class ProfilerService : IProfilerService
	{
		/// <summary>
		/// Per-session key into profilers; with PerSession instancing each client session has its
		/// own instance and key, so Unregister removes only this session's callback.
		/// </summary>
		Guid guid = Guid.NewGuid();
		/// <summary>
		/// Set once Register has confirmed this session's user is an administrator.
		/// </summary>
		volatile bool isAdministrator;
		/// <summary>
		/// Shared by all sessions and both worker threads; every access locks this dictionary.
		/// </summary>
		static Dictionary<Guid, IProfilerServiceCallback> profilers = new Dictionary<Guid, IProfilerServiceCallback>();
		static Queue<RequestInfo> requests = new Queue<RequestInfo>();
		/// <summary>
		/// Set while records wait in the queue and reset by SendThread once it finds the queue
		/// empty, so that thread blocks instead of spinning.
		/// </summary>
		static ManualResetEvent sendEvent = new ManualResetEvent( false );

		public static bool HasProfilers
		{
			get
			{
				lock ( profilers )
					return profilers.Count > 0;
			}
		}

		/// <summary>
		/// Records are dropped rather than queued when no profiler is registered, so the queue
		/// cannot grow with nobody reading it.
		/// </summary>
		public static void OnRequestComplete( RequestInfo info )
		{
			if ( info == null || info.IsEmpty )
				return;

			lock ( profilers )
			{
				if ( profilers.Count == 0 )
					return;
			}

			lock ( requests )
			{
				requests.Enqueue( info );

				sendEvent.Set();
			}
		}

		/// <summary>
		/// Each pass copies the callbacks under the lock and calls them outside it, so a slow
		/// client does not hold up Register or Unregister; an exception from one callback is
		/// swallowed so the others still receive the record.
		/// </summary>
		static void SendThread( object state )
		{
			while ( true )
			{
				IProfilerServiceCallback[] callbacks;

				lock ( profilers )
				{
					if ( profilers.Count == 0 )
						break;

					callbacks = profilers.Values.ToArray();
				}

				RequestInfo info = null;

				lock ( requests )
				{
					if ( requests.Count > 0 )
						info = requests.Dequeue();

					// The reset happens under the same lock that OnRequestComplete holds while it
					// enqueues and sets, so a record added after this check always sets the event
					// again and the wait below wakes.
					if ( info == null || info.IsEmpty )
						sendEvent.Reset();
				}

				// The one-minute cap makes the loop recheck whether any profiler remains even when
				// no records arrive.
				if ( info == null )
					sendEvent.WaitOne( TimeSpan.FromMinutes( 1 ) );
				else
				{
					foreach ( IProfilerServiceCallback callback in callbacks )
					{
						try
						{
							callback.OnRequestComplete( info );
						}
						catch { }
					}
				}
			}
		}

		/// <summary>
		/// A callback whose IsAlive call throws or returns false is removed from the shared
		/// dictionary; the loop ends once no callbacks remain.
		/// </summary>
		void CheckAliveThread( object state )
		{
			while ( true )
			{
				KeyValuePair<Guid, IProfilerServiceCallback>[] callbacks;

				lock ( profilers )
				{
					if ( profilers.Count == 0 )
						break;

					callbacks = profilers.ToArray();
				}

				foreach ( var pair in callbacks )
				{
					bool isAlive = false;

					try
					{
						isAlive = pair.Value.IsAlive();
					}
					catch { }

					if ( !isAlive )
					{
						lock ( profilers )
							profilers.Remove( pair.Key );
					}
				}

				Thread.Sleep( TimeSpan.FromMinutes( 1 ) );
			}
		}

		public RegisterResult Register( string login, string password, string sid, string host )
		{
			ConnectionParameters parameters = new ConnectionParameters();
			parameters.Login = login;
			parameters.Password = password;
			parameters.Sid = sid;
			parameters.Host = host;
			// A null login selects Windows authentication.
			parameters.WindowsAuthentication = login == null;

			RegisterResult result = new RegisterResult();

			using ( DatabaseGateway database = ApplicationServerService.CreateDatabaseConnection() )
			using ( new DatabaseSession( database ) )
			{
				ClientSessionData clientSessionData = SessionManager.GetUserInfo( parameters, database );

				// In both failure cases the method returns before the callback is stored, so the
				// session receives no records.
				if ( clientSessionData == null )
				{
					result.Status = RegisterStatus.AuthorizationError;
					return result;
				}

				if ( !clientSessionData.Access.IsAdministrator )
				{
					result.Status = RegisterStatus.NotAdministrator;
					return result;
				}

				result.Status = RegisterStatus.Registered;
				// GetServerStatistics refuses to run until this flag is set.
				isAdministrator = true;
				result.ClientViewId = clientSessionData.ClientViewId;

				var query = SelectQueryBuilder.Create( SystemTables.ClientViews, database );
				query.AddField( ClientViews.Id );
				query.AddField( ClientViews.Alias );

				result.ClientViewNames = new List<KeyValuePair<Int32, String>>();

				using ( var reader = query.ExecuteReader() )
				{
					while ( reader.Read() )
						result.ClientViewNames.Add( new KeyValuePair<Int32, String>( reader.GetInt32( 0 ), reader.GetString( 1 ) ) );
				}

				result.ParameterGroups = SelectQueryBuilder.Create( SystemTables.ParameterGroups, database )
					.AddFields( SystemTables.ParameterGroups, ParameterGroups.Id, ParameterGroups.ParentId, ParameterGroups.Alias, ParameterGroups.DisplayOrder, ParameterGroups.UseForReference, ParameterGroups.ObjectTypeGuid, ParameterGroups.Guid, ParameterGroups.IsReport, ParameterGroups.Flags )
					.AddOrder( ParameterGroups.Alias ).ExecuteTypedList<SimpleParameterGroup>();

				lock ( profilers )
				{
					// True when the dictionary was empty before this session is added; only then
					// are the worker threads queued. Registering the same session again overwrites
					// its entry.
					bool hasProfilers = profilers.Count == 0;
					profilers[guid] = OperationContext.Current.GetCallbackChannel<IProfilerServiceCallback>();

					if ( hasProfilers )
					{
						ThreadPool.QueueUserWorkItem( SendThread );
						ThreadPool.QueueUserWorkItem( CheckAliveThread );
					}
				}
			}

			return result;
		}

		public void Unregister()
		{
			lock ( profilers )
				profilers.Remove( guid );
		}

		public bool IsAlive()
		{
			return true;
		}

		public ToolkitDatabaseInformation GetServerStatistics()
		{
			// The statistics use a connection opened just for this call and disposed when it
			// returns.
			if ( !isAdministrator )
				throw new FaultException( "Administrator registration is required." );
			using ( DatabaseGateway database = ApplicationServerService.CreateDatabaseConnection() )
			using ( new DatabaseSession( database ) )
				return DatabaseToolkit.DatabaseToolkit.CollectDatabaseStatistics( database, database.DatabaseName );
		}
	}
}
