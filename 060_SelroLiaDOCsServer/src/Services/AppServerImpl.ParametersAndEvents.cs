/*
 * Implements part of the application server's RPC handlers, covering extended and aliased
 * parameters, object revisions, server tasks and event handlers, session log queries and
 * signatures. Nearly every handler opens a DatabaseClientMethodSession from SessionData and the
 * call context, builds a gateway over session.Database, delegates to it and wraps the result in a
 * ValueTask, and the session is disposed when the using block exits. Handlers that change tasks,
 * event handlers or signature types notify EventServer.EventServerConnection, and sometimes a
 * cache, only when the gateway reports success. Except for GetServerTasks, every handler completes
 * synchronously, so all gateway work is done before its session is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Plugins;
using SelroLia.DOCs.Server.Services.App;

namespace SelroLia.DOCs.Server.Services
{
    internal sealed partial class AppServerImpl : SelroLia.DOCs.Data.Services.AppServer, IDisposable
    {
        /// <summary>
        /// This calls the ParametersGatewayFactory.Create overload that takes the parameter id
        /// itself, not the false flag the extended-parameter handlers below pass. Nothing is
        /// returned to the caller.
        /// </summary>
        public override ValueTask DeleteParameterInfo(int parameterId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                ParametersGatewayFactory.Create(parameterId, session.Database, SessionData).DeleteParameterInfo(parameterId);

                // default is an already completed ValueTask, and returning it leaves the using
                // block, so the session closes only after the synchronous delete has run.
                return default;
            }
        }

		#region Extended parameter methods

		#region Extended parameters

		public override ValueTask<ExtendedParameterInfo> AttachExtendedParameterToGroup(int parameterId, int parameterGroupId, int classId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// Each extended-parameter handler builds its gateway the same way: Create(false,
				// ...) and then an as-cast to IExtendedParametersGateway, with the result used
				// directly on the next line.
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				// The gateway call runs before the ValueTask is built, so the lookup finishes
				// while the session is still open; the same holds for every ValueTask built from a
				// gateway result in this class.
				return new ValueTask<ExtendedParameterInfo>(gateway.AttachExtendedParameterToGroup(parameterId, parameterGroupId, classId));
			}
		}

		public override ValueTask<bool> DetachExtendedParameterFromGroup(int parameterId, int parameterGroupId, int classId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				return new ValueTask<bool>(gateway.DetachExtendedParameterFromGroup(parameterId, parameterGroupId, classId));
			}
		}

		public override ValueTask<ExtendedParameterInfo> GetExtendedParameterInfo(int parameterId, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				return new ValueTask<ExtendedParameterInfo>(gateway.GetExtendedParameterInfo(parameterId));
			}
		}

        /// <summary>
        /// The session is opened without a variable because ExtendedParameterAliasesGateway is
        /// called statically here; the using block still sets the session's scope around the
        /// lookup.
        /// </summary>
        public override ValueTask<AliasedParameterInfo> GetAliasedParameterInfo(int aliasedParameterId, ServerCallContext context)
        {
            using (new DatabaseClientMethodSession(SessionData, context))
            {
                return new ValueTask<AliasedParameterInfo>(ExtendedParameterAliasesGateway.GetAliasedParameterInfo(aliasedParameterId));
            }
        }

        public override ValueTask<ParameterInfoCollection> GetExtendedParametersInfo(List<int> parameterIds, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				return new ValueTask<ParameterInfoCollection>(gateway.GetExtendedParametersInfo(parameterIds));
			}
		}

		public override ValueTask<ParameterInfoCollection> GetExtendedParameters(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				return new ValueTask<ParameterInfoCollection>(gateway.GetExtendedParameters());
			}
		}

		public override ValueTask<ParameterInfoCollection> ReadExtendedParameters(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
                return new ValueTask<ParameterInfoCollection>(gateway.ReadExtendedParameters());
			}
        }

		public override ValueTask<List<ExtendedParameterReferenceLink>> ReadExtendedParametersAliases(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = ParametersGatewayFactory.Create(false, session.Database, SessionData) as IExtendedParametersGateway;
				return new ValueTask<List<ExtendedParameterReferenceLink>>(gateway.ReadExtendedParametersAliases());
			}
		}

		#endregion

		#endregion

        /// <summary>
        /// This is the only handler here that opens no database session. It returns whatever the
        /// PluginManager reports as client-side plugins.
        /// </summary>
        public override ValueTask<List<PluginInfo>> GetPlugins(ServerCallContext context)
        {
            return new ValueTask<List<PluginInfo>>(PluginManager.GetClientSidePlugins());
        }

        /// <summary>
        /// Each revision handler builds its own RevisionsGateway bound to the given referenceId, so
        /// every call works within that one reference. Object id, version, logical guid, new name
        /// and the last-revision flag go to the gateway unchanged.
        /// </summary>
        public override ValueTask UseObjectAsRevision(int referenceId, int objectId, int objectVersion, Guid logicalObjectGuid, string newRevisionName, bool isLastRevision, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);
                gateway.UseObjectAsRevision(objectId, objectVersion, logicalObjectGuid, newRevisionName, isLastRevision);

                return default;
            }
        }

        /// <summary>
        /// The gateway result maps each logical object Guid to its list of revision names. The
        /// actualVersionsOnly flag is passed through without change.
        /// </summary>
        public override ValueTask<Dictionary<Guid, List<string>>> GetExistingRevisionNames(int referenceId, List<Guid> logicalObjectGuids, bool actualVersionsOnly, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);

                return new ValueTask<Dictionary<Guid, List<string>>>(gateway.GetExistingRevisionsNames(logicalObjectGuids, actualVersionsOnly));
            }
        }

        public override ValueTask<List<Guid>> NeedUpdateLastRevisionNames(int referenceId, IReadOnlyCollection<Guid> logicalObjectGuids, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);

                return new ValueTask<List<Guid>>(gateway.NeedUpdateLastRevisionNames(logicalObjectGuids));
            }
        }

        /// <summary>
        /// The dictionary maps a logical object Guid to the name to store for it. The handler
        /// returns a completed ValueTask once the gateway update has run inside the session.
        /// </summary>
        public override ValueTask UpdateLastRevisionNames(int referenceId, Dictionary<Guid, string> objectsLastRevisionNames, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);
                gateway.UpdateLastRevisionNames(objectsLastRevisionNames);

                return default;
            }
        }

        /// <summary>
        /// The boolean result comes directly from the gateway, and the handler adds no notification
        /// or cache step.
        /// </summary>
        public override ValueTask<bool> SetRevisionActuality(int referenceId, int objectId, bool isActualRevision,
            ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);

                return new ValueTask<bool>(gateway.SetRevisionActuality(objectId, isActualRevision));
            }
        }

        public override ValueTask<List<RevisionNameChange>> GetRevisionsToRename(int referenceId, int classId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);

                return new ValueTask<List<RevisionNameChange>>(gateway.GetRevisionsToRename(classId));
            }
        }

		/// <summary>
		/// The whole list of name changes goes to the gateway in one call, and its boolean result
		/// is returned unchanged.
		/// </summary>
		public override ValueTask<bool> RenameRevisions(int referenceId, List<RevisionNameChange> revisionNamesChanges, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				RevisionsGateway gateway = new RevisionsGateway(session.Database, SessionData, referenceId);

				return new ValueTask<bool>(gateway.RenameRevisions(revisionNamesChanges));
			}
		}

		/// <summary>
		/// Unlike the other revision handlers, this needs no reference id. It calls a static
		/// RevisionsGateway method with the database and session data and returns the list of ints
		/// that method produces.
		/// </summary>
		public override ValueTask<List<int>> CheckUsingRevisionNamingRule(Guid ruleGuid, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
                return new ValueTask<List<int>>(RevisionsGateway.CheckUsingRevisionNamingRule(session.Database, SessionData, ruleGuid));
			}
		}

		#region Server event methods

		public override ValueTask<ServerTask> GetServerTask(GuidKey key, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				ServerTask task = gateway.GetTask(key);

				return new ValueTask<ServerTask>(task);
			}
		}

		/// <summary>
		/// This handler is async, so both using blocks stay open until AppManager.Send has finished
		/// writing rows to the response. The reader is declared last, so it is disposed before the
		/// session. ConfigureAwait(false) lets the rest of the method run without returning to the
		/// captured context.
		/// </summary>
		public override async ValueTask GetServerTasks(ServerTaskLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			using (SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Notification.ServerTaskReader reader = new SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Notification.ServerTaskReader(settings, session.Database, SessionData))
			{
				await AppManager.Send(reader, response).ConfigureAwait(false);
			}
		}

		#endregion

		/// <summary>
		/// The task the client sent is saved through the gateway, and listeners are told about the
		/// change only when a non-null key comes back.
		/// </summary>
		public override ValueTask<GuidKey> SaveServerTask(SelroLia.DOCs.Data.ServerTask task, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				GuidKey key = gateway.SaveTask(task);
				if (key != null)
				{
                    // The object passed to NotifyTaskChanged is the task as the client sent it,
                    // not a copy read back from the database.
                    EventServer.EventServerConnection.NotifyTaskChanged(task);
				}
				return new ValueTask<GuidKey>(key);
			}
		}

		public override ValueTask<bool> DeleteServerTask(int id, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				// The event server is told about the deletion only when the gateway reports that
				// it deleted the task; otherwise false is returned with no notification.
				if (gateway.DeleteTask(id))
				{
					// NotifyTaskDeleted takes an array, so the single id is wrapped in a
					// one-element array.
					int[] ids = { id };
                    EventServer.EventServerConnection.NotifyTaskDeleted(ids);

					return new ValueTask<bool>(true);
				}
				return new ValueTask<bool>(false);
			}
		}

		public override ValueTask<bool> DeleteServerTasks(int[] ids, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// A null or empty id array counts as success: true is returned without touching
				// the database or notifying anyone.
				if (ids == null || ids.Length == 0)
				{
					return new ValueTask<bool>(true);
				}

				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				// One id goes through DeleteTask and several go through DeleteTasks. For example,
				// {7} calls DeleteTask(7) and {7, 8} calls DeleteTasks. Either way the
				// notification gets the whole array as the caller sent it.
				if (ids.Length == 1 ? gateway.DeleteTask(ids[0]) : gateway.DeleteTasks(ids))
				{
                    EventServer.EventServerConnection.NotifyTaskDeleted(ids);

					return new ValueTask<bool>(true);
				}
				return new ValueTask<bool>(false);
			}

		}

		public override ValueTask<List<ServerEventHandler>> GetServerEventHandlers(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				List<ServerEventHandler> eventHandlers = gateway.GetEventHandlers();

				return new ValueTask<List<ServerEventHandler>>(eventHandlers);
			}
		}

		/// <summary>
		/// A non-null save result triggers two refreshes: the local ServerEventsManager reloads its
		/// handlers, which the null-conditional call skips when there is no Instance, and then the
		/// event server connection is told to update.
		/// </summary>
		public override ValueTask<ServerEventHandlerSaveResult> SaveServerEventHandler(ServerEventHandler eventHandler, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				ServerEventHandlerSaveResult result = gateway.SaveEventHandler(eventHandler);
				if (result != null)
				{
					ServerEventsManager.Instance?.LoadEventHandlers();
                    EventServer.EventServerConnection.UpdateEventHandlers();
				}
				return new ValueTask<ServerEventHandlerSaveResult>(result);
			}
		}

		/// <summary>
		/// On a successful delete the same two refreshes run as after a save, but in the opposite
		/// order: the event server connection first, then the local reload.
		/// </summary>
		public override ValueTask<bool> DeleteServerEventHandler(Guid eventHandler, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
				bool result = gateway.DeleteEventHandler(eventHandler);

				if (result)
				{
                    EventServer.EventServerConnection.UpdateEventHandlers();
					ServerEventsManager.Instance?.LoadEventHandlers();
				}
				return new ValueTask<bool>(result);
			}
		}
		#region exchange databases
		/// <summary>
		/// The Stream returned to the caller is the one the gateway produces for the requested
		/// handler ids. The session is disposed when this method returns.
		/// </summary>
		public override ValueTask<Stream> ExportServerEventHandlers(List<Guid> ids, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new ServerTasksGateway(session.Database, SessionData);
				return new ValueTask<Stream>(gateway.ExportEventHandlers(ids));
			}
		}

		/// <summary>
		/// The incoming stream goes straight to the gateway, and the handlers it produces are
		/// returned. No refresh or notification follows the import.
		/// </summary>
		public override ValueTask<List<ServerEventHandler>> ImportServerEventHandlers(Stream stream, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				var gateway = new ServerTasksGateway(session.Database, SessionData);
				return new ValueTask<List<ServerEventHandler>>(gateway.ImportEventHandlers(stream));
			}
		}
		#endregion

		/// <summary>
		/// Only system sessions may call this; any other session gets an InvalidOperationException
		/// before any database work.
		/// </summary>
		public override ValueTask<List<RaisedServerEvent>> GetRaisedServerEvents(DateTime dateTime, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				if (!SessionData.IsSystem)
				{
					throw new InvalidOperationException();
				}

				// An extra DatabaseSession is opened over the same database for the query, and it
				// is disposed before the outer client method session.
				using (new DatabaseSession(session.Database))
				{
					// The cast on null picks the ServerTasksGateway constructor overload whose
					// second parameter is ClientSessionData, so the gateway is built with no
					// client session data.
					ServerTasksGateway gateway = new ServerTasksGateway(session.Database, (ClientSessionData)null);
					List<RaisedServerEvent> result = gateway.GetRaisedEvents(dateTime);

					return new ValueTask<List<RaisedServerEvent>>(result);
				}
			}
		}

		/// <summary>
		/// This handler has the same system-only check and the same null-session gateway as
		/// GetRaisedServerEvents, but takes no time argument.
		/// </summary>
		public override ValueTask<List<RaisedServerEvent>> GetNewOnsetDateRaisedEvents(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				if (!SessionData.IsSystem)
				{
					throw new InvalidOperationException();
				}

				using (new DatabaseSession(session.Database))
				{
					ServerTasksGateway gateway = new ServerTasksGateway(session.Database, (ClientSessionData)null);
					List<RaisedServerEvent> result = gateway.GetNewOnsetDateEvents();

					return new ValueTask<List<RaisedServerEvent>>(result);
				}
			}
		}

        public override ValueTask<SessionLogEventDetails> GetSessionEventDetail(long eventId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // The administrator check runs before any database session or log gateway is
                // opened.
                LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

                using (new DatabaseSession(session.Database))
                {
                    // The log gateway is disposable and is the innermost using, so it is disposed
                    // first, then the DatabaseSession, then the client method session.
                    using (SessionsLogReadGateway logGateway = new SessionsLogReadGateway(session.Database, SessionData))
                    {
                        // The single id is wrapped in an array so the batch method can be reused.
                        // SingleOrDefault gives the default value when no details come back and
                        // throws if more than one does.
                        return new ValueTask<SessionLogEventDetails>(logGateway.GetDataChangeEventDetails(new[] { eventId }).SingleOrDefault());
                    }
                }
            }
        }

        public override ValueTask<SessionLogEventDetails[]> GetSessionEventDetails(long[] eventIds, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

                using (new DatabaseSession(session.Database))
                {
                    using (SessionsLogReadGateway logGateway = new SessionsLogReadGateway(session.Database, SessionData))
                    {
                        return new ValueTask<SessionLogEventDetails[]>(logGateway.GetDataChangeEventDetails(eventIds));
                    }
                }
            }
        }

        /// <summary>
        /// This handler uses the same nested DatabaseSession and log-gateway scopes as the detail
        /// handlers above.
        /// </summary>
        public override ValueTask<SessionLogFilterParameters> GetSessionEventFilterParameters(ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                using (new DatabaseSession(session.Database))
                {
                    using (SessionsLogReadGateway logGateway = new SessionsLogReadGateway(session.Database, SessionData))
                    {
                        return new ValueTask<SessionLogFilterParameters>(logGateway.GetLoggedEventFilterParameters());
                    }
                }
            }
        }

		#region Signatures

		/// <summary>
		/// Each signature-type handler creates a new SignatureTypeGateway inline for a single call.
		/// </summary>
		public override ValueTask<List<SignatureType>> GetSignatureTypes(ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<List<SignatureType>>(new SignatureTypeGateway(session.Database, SessionData).GetSignatureTypes());
			}
		}

		public override ValueTask<SignatureType> GetSignatureType(GuidKey key, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<SignatureType>(new SignatureTypeGateway(session.Database, SessionData).GetSignatureType(key));
			}
		}

		public override ValueTask<SignatureType> FindSignatureType(string signatureType, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<SignatureType>(new SignatureTypeGateway(session.Database, SessionData).FindSignatureType(signatureType));
			}
		}

		public override ValueTask<GuidKey> AddSignatureType(SignatureType signType, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// AddSignatureType returns the new key, or null when nothing was added.
				var result = new SignatureTypeGateway(session.Database, SessionData).AddSignatureType(signType);
				if (result != null)
				{
					// Cached parameter group trees that use this signature type are dropped before
					// the event server is told about the change, and the same order is kept for
					// edit and delete.
					ParameterGroupTreeCache.RemoveUsingTypeGroups(result.Id);
                    EventServer.EventServerConnection.OnSignatureTypeChanged(result.Id, ChangeType.Added);
				}
				return new ValueTask<GuidKey>(result);
			}
		}

		public override ValueTask<bool> EditSignatureType(SignatureType signType, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				if (new SignatureTypeGateway(session.Database, SessionData).EditSignatureType(signType))
				{
                    // The id comes from the Key of the SignatureType the client sent, because
                    // EditSignatureType returns only a boolean.
                    ParameterGroupTreeCache.RemoveUsingTypeGroups(signType.Key.Id);
                    EventServer.EventServerConnection.OnSignatureTypeChanged(signType.Key.Id, ChangeType.Changed);
					return new ValueTask<bool>(true);
				}
				else
					return new ValueTask<bool>(false);
			}
		}

		public override ValueTask<bool> DelSignatureType(int id, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				// A false result from the gateway skips both the cache removal and the Deleted
				// notification.
				if (new SignatureTypeGateway(session.Database, SessionData).DelSignatureType(id))
				{
                    ParameterGroupTreeCache.RemoveUsingTypeGroups(id);
                    EventServer.EventServerConnection.OnSignatureTypeChanged(id, ChangeType.Deleted);
					return new ValueTask<bool>(true);
				}
				else
					return new ValueTask<bool>(false);
			}
		}

		public override ValueTask<bool> IsSignatureTypeInUse(int key, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<bool>(new SignatureTypeGateway(session.Database, SessionData).IsSignatureTypeInUse(key));
			}
		}


		/// <summary>
		/// Signature handlers only return what SignatureGateway gives back. Unlike the
		/// signature-type handlers, they clear no cache and send no event-server notification.
		/// </summary>
		public override ValueTask<Data.Signature> AddSignature(Data.Signature sign, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Data.Signature>(new SignatureGateway(session.Database, SessionData).AddSignature(sign));
			}
		}

		public override ValueTask<Data.Signature> EditSignature(Data.Signature sign, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Data.Signature>(new SignatureGateway(session.Database, SessionData).EditSignature(sign));
			}
		}

		/// <summary>
		/// This handler delegates to the gateway's UpdateDate method and returns the Signature it
		/// gives back.
		/// </summary>
		public override ValueTask<Data.Signature> UpdateDateOfSignature(Data.Signature sign, ServerCallContext context)
		{
			using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
			{
				return new ValueTask<Data.Signature>(new SignatureGateway(session.Database, SessionData).UpdateDate(sign));
			}
		}
		#endregion
	}
}
