/*
 * Exposes server operations to clients: deleting objects, setting global values, fetching icons,
 * moving and renaming file folders, editing workflows and hierarchy links, managing server tasks
 * and event handlers, converting nomenclature classes, reordering reference objects, handling
 * client configurations and access filters, and renumbering technology operations. Each method
 * opens a DatabaseClientMethodSession keyed by SessionData.ClientViewId, passing the method name
 * and its arguments, then hands the work to a gateway built on that session's Database and the
 * same SessionData. FaultException is logged and then either rethrown or turned into a null or
 * false result. Any other exception is wrapped by Fault.Build under a per-method InernalError
 * code. The server task and event handler methods also push change notifications through
 * EventServerConnection after the gateway reports success.
 */
namespace SelroLia.DOCs.Server
{
    #region Using Directives

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Data;
    using global::System.Data.Common;
    using global::System.ServiceModel;

    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Mail;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using global::SelroLia.DOCs.DatabaseObjects.ServerEvents;
    using global::SelroLia.DOCs.Server.EventServer;
    using global::System.Linq;
    #endregion

    partial class ApplicationServer
    {
		/// <summary>
		/// Deletes each key in the list, which may span several references, and returns how many
		/// the gateway reported as actually deleted. For example, three keys where one comes back
		/// with IsDeleted false return 2. Every deletion runs inside one explicit DatabaseSession
		/// that is committed once, after the whole loop.
		/// </summary>
		public int DeleteObjects(List<ObjectKey> objects)
		{
            try
            {
                int deletedCount = 0;
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteObjects", objects))
                {
                    // The explicit session groups all per-object deletions together. If any
                    // DeleteRecord call throws, control leaves before Commit, so nothing in this
                    // session is committed here.
                    using (DatabaseSession databaseSession = new DatabaseSession(session.Database, "SaveObjects", false))
                    {
                        foreach (ObjectKey objectKey in objects)
                        {
                            // A new ReferenceGateway is built for every key because the gateway is
                            // bound to one ReferenceId, and keys in the list may belong to
                            // different references. The false argument is passed through to
                            // DeleteRecord unchanged.
                            DeleteRecordInfo deleteInfo = new ReferenceGateway(session.Database, objectKey.ReferenceId, SessionData).DeleteRecord(objectKey.ObjectId, false);
                            // Objects that the gateway declines to delete are not an error; they
                            // are simply left out of the count.
                            if (deleteInfo.IsDeleted)
                            {
                                ++deletedCount;
                            }
                        }
                        // Commit runs only after every key has been processed, so the returned
                        // count matches what was committed.
                        databaseSession.Commit();
                    }
                }
                return deletedCount;
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch(Exception ex)
            {
                // Any other exception, including one raised by the session itself, is wrapped into
                // a fault tagged with this method's error code.
                throw Fault.Build(InernalError.DeleteObjectsMethod, ex);
            }
        }

        /// <summary>
        /// Writes the given parameter values for one object of the reference identified by
        /// referenceId. The gateway call does all the work, and nothing is returned.
        /// </summary>
        public void SetGlobalValues(int referenceId, int objectId, List<Parameter> values)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetGlobalValues", referenceId, objectId, values))
                {
                    var gateway = new ReferenceGateway(session.Database, referenceId, SessionData);
                    gateway.SetGlobalValues(objectId, values);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.SetGlobalValues, ex);
            }
        }

        /// <summary>
        /// Returns the icon bytes that IconsGateway gives for the icon type and object id. The byte
        /// array is passed back to the client as is.
        /// </summary>
        public byte[] GetIcon(IconType type, int objectId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetIcon", type, objectId))
                {
                    return new IconsGateway(session.Database, SessionData).GetIcon(type, objectId);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetIcon, ex);
            }
        }

        /// <summary>
        /// Looks up the legacy slave file records tied to the master file guid and returns the
        /// gateway's list directly.
        /// </summary>
        public List<LegacySlaveFileInfo> GetLegacySlaveFileInfo(Guid masterFileGuid)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetLegacySlaveFileInfo", masterFileGuid))
                {
                    return new LegacyGateway(session.Database, SessionData).GetLegacySlaveFileInfo(masterFileGuid);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetLegacySlaveFileInfo, ex);
            }
        }

        /// <summary>
        /// Renames a file reference folder and returns the updated folder object from the gateway.
        /// The changelist comment is passed through unchanged.
        /// </summary>
        public ReferenceDataObject RenameFileReferenceFolder(int folderId, string newName, string changelistComment)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "RenameFileReferenceFolder", folderId, newName, changelistComment))
                {
                    return new FileReferenceGateway(session.Database, SessionData).RenameFolder(folderId, newName, changelistComment);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.RenameFileReferenceFolder, ex);
            }
        }

        /// <summary>
        /// Moves a folder under newFolderId through FileReferenceGateway.MoveFolder with its last
        /// argument set to true. MoveFileToFolder calls the same gateway method with false.
        /// </summary>
        public ReferenceDataObject MoveFileReferenceFolder(int folderId, int newFolderId, string changelistComment)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "MoveFileReferenceFolder", folderId, newFolderId, changelistComment))
                {
                    return new FileReferenceGateway(session.Database, SessionData).MoveFolder(folderId, newFolderId, changelistComment, true);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.MoveFileReferenceFolder, ex);
            }
        }

        /// <summary>
        /// Uses the same MoveFolder call as MoveFileReferenceFolder, but passes the file id in the
        /// folder position, an empty changelist comment, and false as the final flag. Whatever the
        /// gateway does differently for files depends on that flag.
        /// </summary>
        public ReferenceDataObject MoveFileToFolder(int fileId, int parentFolderID)
        {
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "MoveFileToFolder", fileId, parentFolderID))
				{
					return new FileReferenceGateway(session.Database, SessionData).MoveFolder(fileId, parentFolderID, string.Empty, false);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.MoveFileToFolder, ex);
			}
		}

        /// <summary>
        /// Adds the given objects to the workflow and returns the list of keys that the gateway
        /// reports back.
        /// </summary>
        public List<ObjectKey> AddWorkflowObjects(int workflowId, List<ObjectKey> objects)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "AddWorkflowObjects", workflowId, objects))
                {
                    return new WorkflowGateway(session.Database, SessionData).AddObjects(workflowId, objects);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.AddWorkflowObjectsMethod, ex);
            }
        }

        /// <summary>
        /// Removes objects from the workflow. The objects are grouped as GroupObjects of int, so
        /// each group carries its own set of ids for the gateway.
        /// </summary>
        public void RemoveWorkflowObjects(int workflowId, List<GroupObjects<int>> objects)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "RemoveWorkflowObjects", workflowId, objects))
                {
                    new WorkflowGateway(session.Database, SessionData).RemoveObjects(workflowId, objects);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.RemoveWorkflowObjectsMethod, ex);
            }
        }

		/// <summary>
		/// Sets the work stage for the task and returns the object flags that the gateway produces
		/// as a result.
		/// </summary>
		public List<ObjectFlag> SetWorkflowWorkStage(int taskId)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetWorkflowWorkStage", taskId))
				{
					return new WorkflowGateway(session.Database, SessionData).SetWorkStage(taskId);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.SetWorkStageMethod, ex);
			}
		}

        /// <summary>
        /// Applies the solution identified by solutionGuid to the task, along with the resolution
        /// text, and returns the gateway's ApplySolutionResult unchanged.
        /// </summary>
        public ApplySolutionResult ApplyWorkflowSolution(int taskId, Guid solutionGuid, string resolution)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ApplyWorkflowSolution", taskId, solutionGuid, resolution))
                {
                    return new WorkflowGateway(session.Database, SessionData).ApplySolution(taskId, solutionGuid, resolution);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.ApplySolutionMethod, ex);
            }
        }

        /// <summary>
        /// Makes mainLinkGuid the primary hierarchy link of the object. The gateway is scoped to
        /// both referenceId and hierarchyGroupId, and ChangePrimaryLink is called with true; its
        /// boolean result is returned.
        /// </summary>
        public bool SetMainHierarchyLink(int referenceId, int hierarchyGroupId, int objectId, Guid mainLinkGuid)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SetMainHierarchyLink", referenceId, hierarchyGroupId, objectId, mainLinkGuid))
                {
                    return new ComplexHierarchyReferenceGateway(referenceId, hierarchyGroupId, session.Database, SessionData).ChangePrimaryLink(objectId, mainLinkGuid, true);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.SetMainHierarchyLinkMethod, ex);
            }
        }

        /// <summary>
        /// Loads one server task by key. Unlike most methods here, the key is not passed to the
        /// session, so only the method name is recorded there.
        /// </summary>
        public ServerTask GetServerTask(GuidKey key)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetServerTask"))
                {
                    return new ServerTasksGateway(session.Database, SessionData).GetTask(key);
                }
            }
            catch (FaultException ex)
            {
                // In this method and the other server task and event handler methods, a
                // FaultException is logged and then swallowed. The caller gets null or false, the
                // same value it would get for a missing or failed result, so it cannot tell the
                // two apart.
                Fault.LogError(ex);
                return null;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetServerTaskMethod, ex);
            }
        }

        /// <summary>
        /// Returns the server tasks that match the load settings, or null if the gateway raised a
        /// fault.
        /// </summary>
        public List<ServerTask> GetServerTasks(ServerTaskLoadSettings settings)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetServerTasks", settings))
                {
                    return new ServerTasksGateway(session.Database, SessionData).GetTasks(settings);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                return null;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetServerTasksMethod, ex);
            }
        }

		/// <summary>
		/// Saves the task and, only if the gateway returns a key, notifies the event server that
		/// the task changed. A null key means no notification is sent, and null is returned.
		/// </summary>
		public GuidKey SaveServerTask(ServerTask task)
		{
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveServerTask", task))
                {
                    GuidKey savedTaskKey = new ServerTasksGateway(session.Database, SessionData).SaveTask(task);
                    if (savedTaskKey != null)
                    {
                        // The task object itself is sent in the notification, not the returned
                        // key. The notification is sent while the method session is still open.
                        EventServerConnection.NotifyTaskChanged(task);
                    }
                    return savedTaskKey;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                return null;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.SaveServerTaskMethod, ex);
            }
        }

        /// <summary>
        /// Deletes one task by id and returns true only when the gateway confirms the deletion. In
        /// that case the deletion is also broadcast through the event server as a one-element id
        /// array.
        /// </summary>
        public bool DeleteServerTask(int id)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteServerTask", id))
                {
                    if (new ServerTasksGateway(session.Database, SessionData).DeleteTask(id))
                    {
                        EventServerConnection.NotifyTaskDeleted(new int[] { id });
                        return true;
                    }
                    return false;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                return false;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.DeleteServerTaskMethod, ex);
            }
        }

        /// <summary>
        /// Deletes several tasks at once. Null or empty input counts as success with no gateway
        /// call and no notification, but the session has already been opened with the ids by then.
        /// </summary>
        public bool DeleteServerTasks(int[] ids)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteServerTasks", ids))
                {
                    if (ids == null || ids.Length == 0)
                    {
                        return true;
                    }

                    ServerTasksGateway gateway = new ServerTasksGateway(session.Database, SessionData);
                    // A single id goes through DeleteTask and several ids go through DeleteTasks.
                    // For example, [7] calls DeleteTask(7), while [7, 9] calls DeleteTasks with
                    // both ids.
                    if (ids.Length == 1 ? gateway.DeleteTask(ids[0]) : gateway.DeleteTasks(ids))
                    {
                        // The notification carries the whole input array. The bulk path returns a
                        // single boolean, so no check is made for which individual ids were
                        // actually deleted.
                        EventServerConnection.NotifyTaskDeleted(ids);
                        return true;
                    }
                    return false;
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                return false;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.DeleteServerTasksMethod, ex);
            }
        }

        /// <summary>
        /// Returns every server event handler from the gateway, or null if the gateway raised a
        /// fault.
        /// </summary>
        public List<ServerEventHandler> GetServerEventHandlers()
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetServerEventHandlers"))
                {
                    return new ServerTasksGateway(session.Database, SessionData).GetEventHandlers();
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                return null;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetServerEventHandlersMethod, ex);
            }
        }


		/// <summary>
		/// Saves an event handler. On success it first reloads handlers in the local
		/// ServerEventsManager, if one has been created, and then tells the event server to update
		/// its handlers.
		/// </summary>
		public bool SaveServerEventHandler(ServerEventHandler eventHandler)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveServerEventHandler", eventHandler))
				{
					bool result = new ServerTasksGateway(session.Database, SessionData).SaveEventHandler(eventHandler);
					if (result)
					{
                        // The Instance check lets this method run even when no ServerEventsManager
                        // is present; in that case only the event server is updated.
                        if (ServerEventsManager.Instance != null)
                        {
                            ServerEventsManager.Instance.LoadEventHandlers();
                        }
                        EventServerConnection.UpdateEventHandlers();
					}
					return result;
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				return false;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.SaveServerEventHandlerMethod, ex);
			}
		}

		/// <summary>
		/// Deletes an event handler by guid. On success it updates the event server first and then
		/// reloads the local manager, which is the reverse of the order SaveServerEventHandler
		/// uses.
		/// </summary>
		public bool DeleteServerEventHandler(Guid eventHandler)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteServerEventHandler", eventHandler))
				{
					bool result = new ServerTasksGateway(session.Database, SessionData).DeleteEventHandler(eventHandler);
					if (result)
					{
						EventServerConnection.UpdateEventHandlers();
                        if (ServerEventsManager.Instance != null)
                        {
                            ServerEventsManager.Instance.LoadEventHandlers();
                        }
                    }
					return result;
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				return false;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.DeleteServerEventHandlerMethod, ex);
			}
		}

		/// <summary>
		/// Runs the ConvertInheritNomenclatureClasses stored procedure for one nomenclature class
		/// guid and returns the procedure's scalar result as an int. Execution happens inside an
		/// explicit DatabaseSession, which is committed once the result has been read.
		/// </summary>
		public int ConvertInheritNomenclatureClasses(Guid nomenclatureClassGuid)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ConvertInheritNomenclatureClasses", nomenclatureClassGuid))
				{
					using (SelroLia.DOCs.Database.DatabaseSession databaseSession = new SelroLia.DOCs.Database.DatabaseSession(session.Database, "CONVNOM",  false))
					{
						var queryCreator = new QueryCreator(databaseSession.Database);
						// The single parameter is a Guid built by the database layer with size -1.
						// Its generated ParameterName is what ties the procedure text to the
						// value.
						DbParameter[] parameters = new DbParameter[]
						{
							databaseSession.Database.CreateParameter(ParameterTypeId.Guid, -1, nomenclatureClassGuid),
						};
						
						// QueryCreator.Proc builds the procedure call text around the parameter
						// name, so the command runs as CommandType.Text and not as a stored
						// procedure type. The scalar is cast straight to int, so a null or non-int
						// result throws, and that exception is wrapped under this method's error
						// code.
						int result = (int)databaseSession.Database.Execute(ExecuteType.Scalar, queryCreator.Proc(StoredProcedures.ConvertInheritNomenclatureClasses, parameters[0].ParameterName), parameters, CommandType.Text);
						// Commit comes after the cast, so a result that cannot be cast leaves the
						// session uncommitted.
						databaseSession.Commit();

						return result;
					}
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.ConvertInheritNomenclatureClassesMethod, ex);
			}
		}

		/// <summary>
		/// Moves one object up or down within the group and returns the id pairs that the gateway
		/// reports. The groupId is used as the gateway's reference id.
		/// </summary>
		public List<KeyValuePair<int, int>> MoveReferenceObject(int groupId, int objectId, bool up)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "MoveReferenceObject", groupId, objectId, up))
				{
					return new ReferenceGateway(session.Database, groupId, SessionData).MoveObject(objectId, up);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.MoveReferenceObject, ex);
			}
		}

        /// <summary>
        /// Moves several objects to the given order position within the group and returns the
        /// gateway's id pairs, in the same form as MoveReferenceObject.
        /// </summary>
        public List<KeyValuePair<int, int>> MoveReferenceObjects(int groupId, List<int> objectIds, int order)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "MoveReferenceObjects", groupId, objectIds, order))
                {
                    return new ReferenceGateway(session.Database, groupId, SessionData).MoveObjects(objectIds, order);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.MoveReferenceObjects, ex);
            }
        }

        /// <summary>
        /// Returns the client-type configurations, dropping any entry whose Guid is Guid.Empty.
        /// GetWebConfigurations does not apply this filter.
        /// </summary>
        public List<ClientConfiguration> GetClientConfigurations()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetClientConfigurations"))
				{
					// Passing null as the first argument to GetConfigurations, together with the
					// Client type, selects configurations by type alone. The result is a keyed
					// collection, so only its Values are taken.
					return new ClientConfigurationsGateway(session.Database, SessionData).GetConfigurations(null, ConfigurationType.Client).Values.Where(c => c.Guid != Guid.Empty).ToList();
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.GetClientConfigurations, ex);
			}
		}

		/// <summary>
		/// Returns every web-type configuration with no filtering. Failures are reported under the
		/// same InernalError.GetClientConfigurations code as the client variant.
		/// </summary>
		public List<ClientConfiguration> GetWebConfigurations()
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetWebConfigurations"))
				{
					return new ClientConfigurationsGateway(session.Database, SessionData).GetConfigurations(null, ConfigurationType.Web).Values.ToList();
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.GetClientConfigurations, ex);
			}
		}

        /// <summary>
        /// Returns whatever the gateway treats as the default configuration. Failures are tagged
        /// with InernalError.GetClientConfiguration.
        /// </summary>
        public ClientConfiguration GetDefaultConfiguration()
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetDefaultConfiguration"))
                {
                    return new ClientConfigurationsGateway(session.Database, SessionData).GetDefaultConfiguration();
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetClientConfiguration, ex);
            }
        }

        /// <summary>
        /// Saves the configuration through the gateway, passing false as Save's second argument.
        /// </summary>
        public void SaveClientConfiguration(ClientConfiguration configuration)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveClientConfiguration", configuration))
				{
					new ClientConfigurationsGateway(session.Database, SessionData).Save(configuration, false);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.SaveClientConfiguration, ex);
			}
		}

        /// <summary>
        /// Deletes a configuration by guid and returns the gateway's boolean result.
        /// </summary>
        public bool DeleteClientConfiguration(Guid configurationGuid)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "DeleteClientConfiguration", configurationGuid))
                {
                    return new ClientConfigurationsGateway(session.Database, SessionData).Delete(configurationGuid);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.DeleteClientConfiguration, ex);
            }
        }

        /// <summary>
        /// Exports the chosen configurations to a byte array. The export runs inside a
        /// DatabaseSession that is disposed right after the gateway call and is never committed
        /// here.
        /// </summary>
        public byte[] ExportClientConfigurations(List<Guid> guids)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ExportClientConfigurations", guids))
				{
					using(new DatabaseSession(session.Database))
						return new ClientConfigurationsGateway(session.Database, SessionData).Export(guids);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.ExportClientConfiguration, ex);
			}
		}

		/// <summary>
		/// Imports configurations from a byte array and returns the resulting list. Like the
		/// export, it runs inside a DatabaseSession that is never committed in this method.
		/// </summary>
		public List<ClientConfiguration> ImportClientConfigurations(Byte[] data)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "ImportClientConfigurations", data))
				{
					using(new DatabaseSession(session.Database))
						return new ClientConfigurationsGateway(session.Database, SessionData).Import(data);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.ImportClientConfiguration, ex);
			}
		}

        /// <summary>
        /// Returns access filters for the reference. The currentUser flag is forwarded to the
        /// gateway, which decides whether to limit the result to the session's user.
        /// </summary>
        public List<AccessFilter> GetAccessFilters(int referenceId, bool currentUser)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "GetAccessFilters", referenceId, currentUser))
                {
                    return new AccessGateway(session.Database, SessionData).GetAccessFilters(referenceId, currentUser);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.GetAccessFilters, ex);
            }
        }

        /// <summary>
        /// Saves the filter list for the reference through AccessGateway. Nothing is returned, so
        /// failures reach the caller only as faults.
        /// </summary>
        public void SaveAccessFilters(int referenceId, List<AccessFilter> filters)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "SaveAccessFilters", referenceId, filters))
                {
                    new AccessGateway(session.Database, SessionData).SaveAccessFilters(referenceId, filters);
                }
            }
            catch (FaultException ex)
            {
                Fault.LogError(ex);
                throw;
            }
            catch (Exception ex)
            {
                throw Fault.Build(InernalError.SaveAccessFilters, ex);
            }
        }

		/// <summary>
		/// Renumbers the operations of a technology process using the first, step and length
		/// values. It returns id-to-text pairs from the gateway, which presumably hold the new
		/// operation numbers.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateTechnologyOperationNumbers(int processId, int first, int step, int length)
		{
			try
			{
				using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, "UpdateTechnologyOperationNumbers", processId, first, step, length))
				{
					return new TechnologyGateway(session.Database, SessionData).UpdateOperationNumbers(processId, first, step, length);
				}
			}
			catch (FaultException ex)
			{
				Fault.LogError(ex);
				throw;
			}
			catch (Exception ex)
			{
				throw Fault.Build(InernalError.UpdateTechnologyOperationNumbers, ex);
			}
		}
    }
}
