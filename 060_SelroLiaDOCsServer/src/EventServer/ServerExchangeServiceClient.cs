/*
 * Named-pipe duplex client to the local event server, plus the callback object that answers the
 * server's requests by reading and updating server tasks and raised events in the database. Each
 * callback opens its own client method session and a database session, and then works through a
 * fresh ServerTasksGateway. Errors are logged and never rethrown, so the event server sees a
 * failure only as a null result from the two query callbacks.
 */
using System;
using System.ServiceModel;

using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.EventService.Contract;
using SelroLia.DOCs.WCFExtensions.Bindings;

namespace SelroLia.DOCs.Server.EventServer
{
	internal class ServerExchangeServiceClient : DuplexClientBase<IServerExchangeService>
	{
		/// <summary>
		/// The pipe address is the fixed base path followed by instanceName and token, joined with
		/// no separator; both ends must build the same string for the connection to succeed.
		/// </summary>
		public ServerExchangeServiceClient(string instanceName, string token ) :
			base( new InstanceContext( new ServerExchangeServiceCallback() ), new DOCsNetNamedPipeBinding(), new EndpointAddress( "net.pipe://localhost/SelroLiaDOCsEventServer/" + instanceName + token ) )
		{
		}

		/// <summary>
		/// Makes the protected base Channel public so that owners of the client can call the
		/// service contract directly.
		/// </summary>
		public new IServerExchangeService Channel
		{
			get { return base.Channel; }
		}
	}

	/// <summary>
	/// Multiple concurrency lets callbacks run at the same time; this works because every call
	/// builds its own sessions and gateway and shares no fields.
	/// </summary>
	[CallbackBehavior( ConcurrencyMode = ConcurrencyMode.Multiple )]
	class ServerExchangeServiceCallback : IServerExchangeServiceCallback
	{
		/// <summary>
		/// Records the execution time and result of a task; the literal false passed to OnExecuted
		/// is forwarded as it stands.
		/// </summary>
		public void OnTaskExecuted( Guid taskGuid, DateTime executeTime, string executeResult )
		{
			using ( var session = new DatabaseClientMethodSession( 0, "OnTaskExecuted", taskGuid, executeTime, executeResult ) )
			{
				try
				{
					using ( new DatabaseSession( session.Database ) )
					{
						var gateway = new ServerTasksGateway( session.Database, null );
						gateway.OnExecuted( taskGuid, false, executeTime, executeResult );
					}
				}
				catch ( Exception e )
				{
					ApplicationServerService.NLog.Error( e );
				}
			}
		}

		/// <summary>
		/// Returns the events the gateway reports for dateTime, or null if any step throws.
		/// </summary>
		public List<RaisedServerEvent> GetRaisedServerEvents(DateTime dateTime)
		{
			using ( var session = new DatabaseClientMethodSession( 0, "GetRaisedServerEvents" ) )
			{
				try
				{
					using (new DatabaseSession(session.Database))
					{
						var gateway = new ServerTasksGateway(session.Database, null);
						return gateway.GetRaisedEvents(dateTime);
					}
				}
				catch (Exception e)
				{
					ApplicationServerService.NLog.Error(e);
				}
				return null;
			}
		}

		/// <summary>
		/// Removes the raised event records whose ids are listed; failures are only logged, so
		/// those events may be returned again later.
		/// </summary>
		public void OnServerEventProcessed(List<int> raisedEventInfoId)
		{
			using (var session = new DatabaseClientMethodSession(0, "OnServerEventProcessed"))
			{
				try
				{
					using (new DatabaseSession(session.Database))
					{
						var gateway = new ServerTasksGateway(session.Database, null);
						gateway.DeleteProcessedEvents(raisedEventInfoId);
					}
				}
				catch (Exception e)
				{
					ApplicationServerService.NLog.Error(e);
				}
			}
		}

		/// <summary>
		/// Returns null on failure, the same contract as GetRaisedServerEvents.
		/// </summary>
		public List<RaisedServerEvent> GetNewOnsetDateRaisedEvents()
		{
			using (var session = new DatabaseClientMethodSession(0, "GetNewOnsetDateRaisedEvents"))
			{
				try
				{
					using (new DatabaseSession(session.Database))
					{
						var gateway = new ServerTasksGateway(session.Database, null);
						return gateway.GetNewOnsetDateEvents();
					}
				}
				catch (Exception e)
				{
					ApplicationServerService.NLog.Error(e);
				}
				return null;
			}
		}

		/// <summary>
		/// Writes the given events back through the gateway; errors are logged and swallowed.
		/// </summary>
		public void UpdateOnsetDateRaisedEvents(List<RaisedServerEvent> events)
		{
			using ( var session = new DatabaseClientMethodSession( 0, "UpdateOnsetDateRaisedEvents" ) )
			{
				try
				{
					using ( new DatabaseSession( session.Database ) )
					{
						var gateway = new ServerTasksGateway( session.Database, null );
						gateway.UpdateOnsetDateRaisedEvents( events );
					}
				}
				catch ( Exception e )
				{
					ApplicationServerService.NLog.Error( e );
				}
			}
		}
	}
}
