/*
 * Serves client calls over RPC for access filters, class group settings, signing parameters, table
 * indexes, log reads, object versions, saved settings and views, and working pages. Nearly every
 * method opens a DatabaseClientMethodSession from SessionData and the call context, often opens a
 * DatabaseSession over its Database, builds a gateway around that database and SessionData, calls
 * it once, and wraps the result in an already completed ValueTask. The work runs synchronously, so
 * the gateway call finishes before the using declarations dispose the sessions in reverse order at
 * method exit. Administrator checks appear only on the index and some log reads, and the system
 * log methods answer without touching the database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Server.Services.App;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using IconType = SelroLia.DOCs.Data.IconType;

namespace SelroLia.DOCs.Server.Services
{
	internal sealed partial class AppServerImpl : AppServer, IDisposable
	{
		/// <summary>
		/// One list per AppServerImpl instance, created empty with the object and reachable from
		/// every part of this partial class.
		/// </summary>
		private readonly List<Subscription> _subscriptions = new List<Subscription>();
		private int _nextWatcherId = 1;

		#region Public operations not protected by an open database session scope

		/// <summary>
		/// Opens only the client method session and no DatabaseSession, as its region says; the
		/// gateway returns icon bytes keyed by the requested object Guids.
		/// </summary>
		public override ValueTask<Dictionary<Guid, byte[]>> GetIconsByGuid(IconType type, ICollection<Guid> objectGuids, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<Dictionary<Guid, byte[]>>(new IconsGateway(command.Database, SessionData).GetIcons(type, objectGuids));
		}

		#endregion

		#region Реализация интерфейса AppServer

		#region Public operations

		#region Данные доступа

		/// <summary>
		/// The currentUser flag goes straight to the gateway, which decides whether the filters are
		/// limited to the calling user.
		/// </summary>
		public override ValueTask<List<AccessFilter>> GetAccessFilters(int referenceId, bool currentUser, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<AccessFilter>>(new AccessGateway(command.Database, SessionData).GetAccessFilters(referenceId, currentUser));
		}

		/// <summary>
		/// The block form disposes the command session before the method returns, so the save is
		/// complete by the time the caller sees the completed task.
		/// </summary>
		public override ValueTask SaveAccessFilters(int referenceId, List<AccessFilter> filters, ServerCallContext context)
		{
			using (var command = new DatabaseClientMethodSession(SessionData, context))
			{
				new AccessGateway(command.Database, SessionData).SaveAccessFilters(referenceId, filters);
			}

			// The default non-generic ValueTask is already completed successfully, so the caller
			// gets no result value and can only see failures as exceptions thrown above.
			return default;
		}

		#endregion

		#region Groups

		/// <summary>
		/// The command session is declared first and the DatabaseSession second, so the
		/// DatabaseSession is disposed first when the method exits.
		/// </summary>
		public override ValueTask<ClassGroupSettings> GetClassGroupSettings(int classId, int groupId, Guid settingsId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<ClassGroupSettings>(new ClassesGateway(command.Database, SessionData).GetClassGroupSettings(classId, groupId, settingsId));
		}

		/// <summary>
		/// The bool comes straight from the gateway's SetClassGroupSettings.
		/// </summary>
		public override ValueTask<bool> SetClassGroupSettings(ClassGroupSettings settings, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<bool>(new ClassesGateway(command.Database, SessionData).SetClassGroupSettings(settings));
		}

		/// <summary>
		/// A null inherit value is passed through unchanged, giving the gateway a third state
		/// besides true and false.
		/// </summary>
		public override ValueTask SetEventHandlersInheritance(int groupId, int classObjectId, int eventId, bool? inherit, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			new EventHandlersGateway(command.Database, SessionData).SetEventHandlersInheritance(groupId, classObjectId, eventId, inherit);
			return default;
		}

		/// <summary>
		/// Finds the table behind the parameter group and asks the column cache whether it has a
		/// CounterpartGuid column; the answer is the method's result.
		/// </summary>
		public override ValueTask<bool> IsLinkAlreadyAssymetric(int groupId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			// No DatabaseSession is opened here, unlike the neighbouring group methods; the true
			// argument is passed to the gateway as given.
			var referenceInfo = new ParameterGroupsGateway(command.Database, SessionData).GetParameterGroup(groupId, true);
			// A group whose table has the CounterpartGuid column yields true, and one without it
			// yields false.
			return new ValueTask<bool>(TableColumnsExistCache.Instance.CheckColumnExists(command.Database, referenceInfo.TableName, "CounterpartGuid", true));
		}

		/// <summary>
		/// Signing parameters travel as one string keyed by the group and class pair.
		/// </summary>
		public override ValueTask<string> GetSigningParametersData(int groupId, int classId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<string>(new SignatureGateway(command.Database, SessionData).GetSigningParametersData(groupId, classId));
		}

		/// <summary>
		/// The returned bool is whatever the gateway's setter reports.
		/// </summary>
		public override ValueTask<bool> SetSigningParametersData(int groupId, int classId, string signingParametersData, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<bool>(new SignatureGateway(command.Database, SessionData).SetSigningParametersData(groupId, classId, signingParametersData));
		}

		/// <summary>
		/// Only administrators may read indexes.
		/// </summary>
		public override ValueTask<List<TableIndex>> GetIndexes(int groupId, ServerCallContext context)
		{
			// The check runs before any session is opened, so a non-administrator gets an
			// AccessDenied fault without any database work.
			if (!SessionData.Access.IsAdministrator)
				throw Fault.Build(FaultType.AccessDenied, null);

			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<List<TableIndex>>(new TableIndexesGateway(command.Database, SessionData).GetIndexes(groupId));
		}

		#endregion

		#region Logging

		#region NEW

		#region StructureLog

		/// <summary>
		/// Unlike GetIndexes, the command session is opened before the administrator check, and the
		/// DatabaseSession and gateway come after it.
		/// </summary>
		public override ValueTask<StructureLogEventDetails> GetStructureEventDetail(long eventId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);
			using var session = new DatabaseSession(command.Database);
			// The read gateway is itself disposable and is released before the DatabaseSession and
			// command session.
			using var gateway = new StructureLogReadGateway(command.Database, SessionData);
			// Reuses the batch lookup with a one-element array and takes the first entry, so an id
			// with no stored event yields the type's default value.
			return new ValueTask<StructureLogEventDetails>(gateway.GetEventDetails(new[] { eventId }).FirstOrDefault());
		}

		/// <summary>
		/// Same access rule as the single-event read; the array of ids is handed to the gateway as
		/// is.
		/// </summary>
		public override ValueTask<StructureLogEventDetails[]> GetStructureEventDetails(long[] eventIds, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);
			using var session = new DatabaseSession(command.Database);
			using var gateway = new StructureLogReadGateway(command.Database, SessionData);
			return new ValueTask<StructureLogEventDetails[]>(gateway.GetEventDetails(eventIds));
		}

		/// <summary>
		/// Filter parameters are read without the administrator validation that the detail reads
		/// apply.
		/// </summary>
		public override ValueTask<StructureLogFilterParameters> GetStructureEventFilterParameters(ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			using var gateway = new StructureLogReadGateway(command.Database, SessionData);
			return new ValueTask<StructureLogFilterParameters>(gateway.GetLoggedEventFilterParameters());
		}

		#endregion

		#region SystemLog

		/// <summary>
		/// The filter is ignored and an empty array is returned; the command session is still
		/// opened and disposed.
		/// </summary>
		public override ValueTask<SystemLogEvent[]> GetSystemLogEvents(SystemLogEventFilter filter, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<SystemLogEvent[]>(Array.Empty<SystemLogEvent>());

		}

		/// <summary>
		/// Returns a freshly constructed details object whatever eventId is given.
		/// </summary>
		public override ValueTask<SystemLogEventDetails> GetSystemLogEventDetail(long eventId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<SystemLogEventDetails>(new SystemLogEventDetails());
		}

		/// <summary>
		/// Returns an empty array for any set of ids.
		/// </summary>
		public override ValueTask<SystemLogEventDetails[]> GetSystemLogEventDetails(long[] eventIds, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<SystemLogEventDetails[]>(Array.Empty<SystemLogEventDetails>());
		}

		/// <summary>
		/// Returns a default-constructed parameters object with no database read.
		/// </summary>
		public override ValueTask<SystemLogFilterParameters> GetSystemLogEventFilterParameters(ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<SystemLogFilterParameters>(new SystemLogFilterParameters());
		}

		#endregion

		#region UpdatesLog

		/// <summary>
		/// Reading applied update actions requires administrator access, checked after the command
		/// session opens.
		/// </summary>
		public override ValueTask<UpdatesLogActionApplied[]> GetUpdatesLogActionsApplied(long eventId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);
			using var session = new DatabaseSession(command.Database);
			using var gateway = new UpdatesLogReadGateway(command.Database, SessionData);
			return new ValueTask<UpdatesLogActionApplied[]>(gateway.GetActionsApplied(eventId));
		}

		#endregion

		#endregion

		#endregion

		#region References

		/// <summary>
		/// The gateway is built for one group, so objectId is looked up within that group; the
		/// version and edit time are compared by the gateway.
		/// </summary>
		public override ValueTask<bool> CheckIsObjectVersionActual(int groupId, int objectId, int version, DateTime editDateTime, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new ReferenceVersionsGateway(groupId, command.Database, SessionData).CheckIsObjectVersionActual(objectId, version, editDateTime));
		}

		/// <summary>
		/// groupId goes both to the gateway constructor and to DeleteObjectsVersion.
		/// </summary>
		public override ValueTask<bool> DeleteObjectsVersion(int groupId, List<ObjectVersion> objectsWithVersion, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new ReferenceVersionsGateway(groupId, command.Database, SessionData).DeleteObjectsVersion(groupId, objectsWithVersion));
		}

		#endregion

		#region Settings

		/// <summary>
		/// The incoming Settings object describes what to look up, and the search flag is passed
		/// through to the gateway.
		/// </summary>
		public override ValueTask<Settings> GetSettings(Settings settings, bool search, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<Settings>(new SettingsGateway(command.Database, SessionData).GetSettings(settings, search));
		}

		/// <summary>
		/// The last argument to GetViews is always false here, whatever the caller sends.
		/// </summary>
		public override ValueTask<List<Settings>> GetViews(int groupId, string interfaceName, string application, string contextName, int objectId, Guid folderGuid, int userId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<Settings>>(new SettingsGateway(command.Database, SessionData).GetViews(groupId, interfaceName, application, contextName,
				objectId, folderGuid, userId, false));
		}

		/// <summary>
		/// Delegates to GetExportSettings, so all views means the group's settings as the gateway
		/// exports them.
		/// </summary>
		public override ValueTask<List<Settings>> GetAllViews(int groupId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<List<Settings>>(new SettingsGateway(command.Database, SessionData).GetExportSettings(groupId));
		}

		/// <summary>
		/// Applies a stored view to the given settings and returns the gateway's string result.
		/// </summary>
		public override ValueTask<string> ApplyView(Settings settings, Guid viewId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<string>(new SettingsGateway(command.Database, SessionData).ApplyView(settings, viewId));
		}

		/// <summary>
		/// Returns the stored data of one view as a string.
		/// </summary>
		public override ValueTask<string> GetViewData(Guid viewId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<string>(new SettingsGateway(command.Database, SessionData).GetViewData(viewId));
		}

		/// <summary>
		/// Returns the Guid that the gateway reports for the saved settings; updateData is passed
		/// through.
		/// </summary>
		public override ValueTask<Guid> SaveSettings(Settings settings, bool updateData, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<Guid>(new SettingsGateway(command.Database, SessionData).SaveSettings(settings, updateData));
		}

		/// <summary>
		/// The bool is the gateway's report on the deletion.
		/// </summary>
		public override ValueTask<bool> DeleteSettings(Guid id, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<bool>(new SettingsGateway(command.Database, SessionData).DeleteSettings(id));
		}

		/// <summary>
		/// Both sessions are opened in using blocks and are disposed before the completed task is
		/// returned; the final false argument to ClearUserSettings is fixed.
		/// </summary>
		public override ValueTask ClearUserSettings(List<int> users, string application, ServerCallContext context)
		{
			using (var command = new DatabaseClientMethodSession(SessionData, context))
			using (var session = new DatabaseSession(command.Database))
			{
				new SettingsGateway(command.Database, SessionData).ClearUserSettings(users, application, false);
			}

			return default;
		}

		/// <summary>
		/// clearViews is passed through, so the gateway decides whether saved views are cleared
		/// along with user settings.
		/// </summary>
		public override ValueTask ClearReferenceUsersSettings(int groupId, bool clearViews, ServerCallContext context)
		{
			using (var command = new DatabaseClientMethodSession(SessionData, context))
			using (var session = new DatabaseSession(command.Database))
			{
				new SettingsGateway(command.Database, SessionData).ClearReferenceUserSettings(groupId, clearViews);
			}

			return default;
		}

		/// <summary>
		/// Clears the web settings of one user for one group and configuration id.
		/// </summary>
		public override ValueTask ClearReferenceUserWebSettings(int groupId, int userId, Guid configId, ServerCallContext context)
		{
			using (var command = new DatabaseClientMethodSession(SessionData, context))
			using (var session = new DatabaseSession(command.Database))
			{
				new SettingsGateway(command.Database, SessionData).ClearReferenceUserWebSettings(groupId, userId, configId);
			}

			return default;
		}

		#endregion

		#region Working Pages

		/// <summary>
		/// The flags true, false, null, true passed to GetPages are fixed here and are not chosen
		/// by the caller.
		/// </summary>
		public override ValueTask<List<WorkingPage>> GetWorkingPages(List<PageType> pageTypes, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<List<WorkingPage>>(new WorkingPagesGateway(command.Database, SessionData).GetPages(pageTypes, true, false, null, true));
		}

		/// <summary>
		/// Pages are looked up by GuidKey here, while the data, delete and move calls below take an
		/// int id.
		/// </summary>
		public override ValueTask<WorkingPage> GetWorkingPage(GuidKey pageKey, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<WorkingPage>(new WorkingPagesGateway(command.Database, SessionData).GetPage(pageKey));
		}

		/// <summary>
		/// Returns the page's stored data as raw bytes.
		/// </summary>
		public override ValueTask<byte[]> GetWorkingPageData(int pageId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<byte[]>(new WorkingPagesGateway(command.Database, SessionData).GetPageData(pageId));
		}

		/// <summary>
		/// Unlike GetWorkingPageData, this XML read opens no DatabaseSession.
		/// </summary>
		public override ValueTask<string> GetWorkingPageDataXml(int pageId, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			return new ValueTask<string>(new WorkingPagesGateway(command.Database, SessionData).GetWorkingPageDataXml(pageId));
		}

		/// <summary>
		/// The GuidKey returned by SavePage is the method's result.
		/// </summary>
		public override ValueTask<GuidKey> SaveWorkingPage(WorkingPage page, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<GuidKey>(new WorkingPagesGateway(command.Database, SessionData).SavePage(page));
		}

		/// <summary>
		/// The bool comes from the gateway's SetWorkingPageDataXml.
		/// </summary>
		public override ValueTask<bool> SetWorkingPageDataXml(int pageId, string xmlData, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<bool>(new WorkingPagesGateway(command.Database, SessionData).SetWorkingPageDataXml(pageId, xmlData));
		}

		/// <summary>
		/// The bool comes from the gateway's DeletePage.
		/// </summary>
		public override ValueTask<bool> DeleteWorkingPage(int id, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<bool>(new WorkingPagesGateway(command.Database, SessionData).DeletePage(id));
		}

		/// <summary>
		/// orderChange is passed as given to MovePage, which applies it to the page's position.
		/// </summary>
		public override ValueTask<bool> MoveWorkingPage(int pageId, int orderChange, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<bool>(new WorkingPagesGateway(command.Database, SessionData).MovePage(pageId, orderChange));
		}

		/// <summary>
		/// The Stream is produced while both sessions are open; they are disposed when the method
		/// exits, after the stream is created and before the caller reads it.
		/// </summary>
		public override ValueTask<Stream> ExportWorkingPages(List<int> pageIds, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<Stream>(new WorkingPagesGateway(command.Database, SessionData).Export(pageIds));
		}

		/// <summary>
		/// The imported pages returned are those the gateway builds from the supplied stream.
		/// </summary>
		public override ValueTask<List<WorkingPage>> ImportWorkingPages(Stream stream, ServerCallContext context)
		{
			using var command = new DatabaseClientMethodSession(SessionData, context);
			using var session = new DatabaseSession(command.Database);
			return new ValueTask<List<WorkingPage>>(new WorkingPagesGateway(command.Database, SessionData).Import(stream));
		}

		#endregion



		#endregion

		#endregion
	}
}
