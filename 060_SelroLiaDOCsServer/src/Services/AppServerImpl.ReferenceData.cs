/*
 * Handles the server-side calls for reference objects, links, entities, tolerances, selection
 * ranks, logs and parameter info. Each handler opens a DatabaseClientMethodSession for the call
 * and builds a gateway or reader over that session's database and SessionData. The synchronous
 * handlers compute the result first and then wrap the finished value in a ValueTask. The streaming
 * handlers await AppManager.Send to push reader output into the response writer. Using
 * declarations dispose the reader before the session when the method exits, so both stay open
 * until every write has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Services.App;
using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;

#nullable enable

namespace SelroLia.DOCs.Server.Services
{
	internal sealed partial class AppServerImpl : AppServer, IDisposable
	{
		/// <summary>
		/// Awaiting Send keeps the reader and the session alive until all data sets are written,
		/// because the using declarations dispose only after the await completes.
		/// </summary>
		public override async ValueTask GetAnyReferenceLinkMasterObjects(
			int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, 
			ResponseWriter<DynamicDataSet> response, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			using var reader =
				new AnyReferenceLinkMasterObjectsReader(groupId, linkId, slaveGroupId, slaveId, settings, 
					session.CreateContext(SessionData));

			await AppManager.Send(reader, response).ConfigureAwait(false);
		}

		public override ValueTask<int> GetAnyReferenceLinkMasterObjectsCount(
			int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Builds the same reader as the streaming call, but passes the result of
			// settings.CloneForCounting() in place of the caller's settings.
			using var reader =
				new AnyReferenceLinkMasterObjectsReader(groupId, linkId, slaveGroupId, slaveId,
					settings.CloneForCounting(), session.CreateContext(SessionData));
			
			// ReadCount runs to completion here, so the reader and session are disposed only after
			// the count is known.
			return new ValueTask<int>(reader.ReadCount());
		}

		public override ValueTask<ReferenceDataObjectCollection> GetLinkReferenceData(
			int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The gateway is bound to the master group, while the link group and master record id
			// are passed to the call.
			var gateway = new ReferenceGateway(session.Database, SessionData, masterGroupId);
			var result = gateway.GetLinkReferenceData(settings, linkGroupId, masterRecordId, session.CreateContext(SessionData));

			return new ValueTask<ReferenceDataObjectCollection>(result);
		}

		public override ValueTask<ReferenceDataObject> GetReferenceDataObject(
			int groupId, GuidKey objectKey, DataLoadSettings settings, bool lockObject, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			// Records the group id as profiler request data before any read, so the profiler sees
			// the reference being queried.
			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId });
			var sessionContext = session.CreateContext(SessionData);

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			// The lockObject flag is passed through unchanged, and the read runs with CheckRights,
			// so the caller's access rights apply.
			var referenceDataObject = gateway.GetRecord(objectKey, settings, lockObject, AccessRightsMode.CheckRights, sessionContext);

			return new ValueTask<ReferenceDataObject>(referenceDataObject);
		}

		public override ValueTask<Dictionary<int, ReferenceDataObject>> GetReferenceDataObjects(
			int groupId, GuidKey[] objectKeys, DataLoadSettings settings, bool lockObject, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);
			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId });

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			// Unlike the single-object read, GetRecords receives no session context.
			// GetDataDictionary then reshapes the collection into an int-keyed dictionary.
			var referenceDataObjects = gateway.GetRecords(objectKeys, settings, lockObject, AccessRightsMode.CheckRights);

			return new ValueTask<Dictionary<int, ReferenceDataObject>>(referenceDataObjects.GetDataDictionary());
		}

		public override ValueTask<bool> CheckExistsReferenceDataObject(
			int groupId, GuidKey objectKey, bool isPrototype, ServerCallContext context)
		{
			// Builds the lightest possible load: no parameter groups, no parameters, no links and
			// no children count, since only whether the record exists is returned.
			var settings = new DataLoadSettings();
			settings.LoadParameters.Groups.Clear();
			settings.LoadParameters.Parameters.Clear();
			// Example: with isPrototype false, a record in the Prototype state is outside the
			// accepted states, so the lookup can find nothing and the call returns false.
			settings.States = isPrototype 
				? new List<ReferenceDataObject.States> { ReferenceDataObject.States.Prototype }
				: new List<ReferenceDataObject.States> { ReferenceDataObject.States.Normal, ReferenceDataObject.States.Approved };
			settings.Links = null;
			settings.LoadChildrenCount = false;

			// A fixed false goes into the flag argument of this GetRecord overload instead of a
			// value from the caller.
			bool blockBtree = false;

			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			// AccessRightsMode.None means the caller's rights are not checked here; the answer is
			// only whether a record came back non-null.
			var referenceDataObject = gateway.GetRecord(objectKey.Guid, settings, blockBtree, AccessRightsMode.None);

			return new ValueTask<bool>(referenceDataObject != null);
		}

		public override ValueTask<DynamicData> GetObjectParameterValue(
			int groupId, int objectId, int loadVersion, int parameterId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The single parameter id is wrapped in a one-element array, so the profiler data has
			// the same shape as in the multi-parameter call.
			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId, Parameters = new[] { parameterId } });

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			var result = gateway.GetParameterValue(objectId, loadVersion, parameterId);

			return new ValueTask<DynamicData>(result);
		}

		public override ValueTask<Dictionary<int, DynamicData>> GetObjectParameterValues(
			int groupId, int objectId, int loadVersion, int[] parameterIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId, Parameters = parameterIds });

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			var result = gateway.GetParameterValues(objectId, loadVersion, parameterIds);

			return new ValueTask<Dictionary<int, DynamicData>>(result);
		}

		public override ValueTask<DynamicData> GetHierarchyLinkParameterValue(
			int groupId, int hierarchyLinkId, int parameterId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId, Parameters = new[] { parameterId } });

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			// The hierarchy-link variants look values up by hierarchy link id and take no load
			// version, unlike the object parameter reads above.
			var result = gateway.GetHierarchyParameterValue(hierarchyLinkId, parameterId);

			return new ValueTask<DynamicData>(result);
		}

		public override ValueTask<Dictionary<int, DynamicData>> GetHierarchyLinkParameterValues(
			int groupId, int hierarchyLinkId, int[] parameterIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			session.SetProfilerRequestData(new MethodParameters { ReferenceId = groupId, Parameters = parameterIds });

			var gateway = new ReferenceGateway(session.Database, SessionData, groupId);
			var result = gateway.GetHierarchyParameterValues(hierarchyLinkId, parameterIds);

			return new ValueTask<Dictionary<int, DynamicData>>(result);
		}

		public override ValueTask<bool> ObjectHasLink(int referenceId, int objectId, bool loadDeleted, List<int> relations, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ReferenceGateway(session.Database, SessionData, referenceId);
			// Relations are given as int ids here and as Guids in ObjectHasLinkGuid; otherwise the
			// two calls are built the same way.
			var result = gateway.ObjectHasLink(objectId, loadDeleted, relations);

			return new ValueTask<bool>(result);
		}

		public override ValueTask<bool> ObjectHasLinkGuid(int referenceId, int objectId, bool loadDeleted, List<Guid> relations, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ReferenceGateway(session.Database, SessionData, referenceId);
			var result = gateway.ObjectHasLinkGuid(objectId, loadDeleted, relations);

			return new ValueTask<bool>(result);
		}

		public override ValueTask<DynamicDataTable> GetObjectsHasChildren(
			int groupId, ObjectLoadSettings settings, List<int> objectIds, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The static cache reader receives the database from a freshly created session context
			// rather than from session.Database.
			var dataTable = ChildObjectsCacheReader.GetObjectsHasChildren(
				session.CreateContext(SessionData).Database, SessionData, settings, groupId, objectIds);

			return new ValueTask<DynamicDataTable>(dataTable);
		}

		public override ValueTask<UniqueIndexCheckError> CheckUnique(ReferenceDataObject data, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ReferenceGateway(session.Database, SessionData, data.GroupId);
			// The second argument is a fixed 0 for the single-object check.
			var result = gateway.CheckUnique(data, 0);

			return new ValueTask<UniqueIndexCheckError>(result);
		}

		public override ValueTask<List<UniqueIndexCheckError>> CheckUniqueObjects(ReferenceDataObjectCollection dataObjects, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var result = new List<UniqueIndexCheckError>();
			// An empty collection returns an empty list at once, so no gateway is built.
			if (dataObjects.Count == 0)
				return new ValueTask<List<UniqueIndexCheckError>>(result);

			// Each ReferenceGateway is bound to one group, so objects are grouped by GroupId
			// first. Example: objects in groups 5, 5 and 7 give two gateways. Their errors are
			// appended in the order in which the groups first appear.
			var grouped = dataObjects.GroupBy(d => d.GroupId);
			foreach (var data in grouped)
			{
				var gateway = new ReferenceGateway(session.Database, SessionData, data.Key);
				var errors = gateway.CheckUnique(data.TakeCollection());

				result.AddRange(errors);
			}

			return new ValueTask<List<UniqueIndexCheckError>>(result);
		}

		public override async ValueTask GetEntities(
			EntityLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The final false selects the data-reading form; GetEntitiesCount passes true and then
			// calls ReadCount.
			using var reader = EntityReaders.Create(settings, session.CreateContext(SessionData), false);

			await AppManager.Send(reader, response).ConfigureAwait(false);
		}

		public override ValueTask<int> GetEntitiesCount(EntityLoadSettings settings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			using var reader = EntityReaders.Create(settings, session.CreateContext(SessionData), true);

			return new ValueTask<int>(reader.ReadCount());
		}

		public override async ValueTask GetLinkEntities(
			bool hierarchy, EntityLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> path,
			ResponseWriter<DynamicDataSet> response, ServerCallContext context)
		{
			DynamicDataTable? resultData;

			using var session = new DatabaseClientMethodSession(SessionData, context);
			using var reader = EntityReaders.CreateLink(settings, masterIds, path, session.CreateContext(SessionData), false);

			// Reads the link table first from the same reader that later streams the entities.
			resultData = reader.GetLinks();

			// The property pattern fails on null. A non-null table with 0 rows ends the call with
			// nothing written, while a null table goes on to the entity send.
			if (resultData is { RowCount: 0 })
				return;

			if (hierarchy)
			{
				// The reader is reset before the hierarchy link reader is created from it, because
				// GetLinks has already read from this reader.
				reader.Reset();

				using var hierarchyLinksReader = reader.CreateHierarchyLinkReader();

				// When SendWithCheckData reports false, the method returns before the link table,
				// so no link set is written.
				if (!await AppManager.SendWithCheckData(hierarchyLinksReader, response).ConfigureAwait(false))
					return;
			}
			else
			{
				reader.Reset();
				if (!await AppManager.SendWithCheckData(reader, response).ConfigureAwait(false))
					return;
			}

			// This point is reached with a null table only when the entity data was sent but there
			// are no links to append.
			if (resultData == null)
				return;

			// The links travel as a separate DynamicDataSet tagged with the link-table name,
			// written after all entity data.
			var linksToSend = new DynamicDataSet(SystemDataSetTables.LinkDataTable, new List<DynamicDataTable> { resultData });
			await response.WriteAsync(linksToSend).ConfigureAwait(false);
		}

		public override ValueTask<ReferenceDataObject?> GetPrivateFolder(
			int referenceId, int userId, DataLoadSettings loadSettings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ReferenceGateway(session.Database, SessionData, referenceId);
			// The return type is nullable, so the client must handle the case where the user has
			// no private folder.
			var result = gateway.GetPrivateFolder(userId, loadSettings);

			return new ValueTask<ReferenceDataObject?>(result);
		}

		public override ValueTask<int[]> GetEntrancesInStructures(int objectId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The product structure gateways take no group id, so the object or structure id alone
			// selects the data.
			var gateway = new ProductStructuresGateway(session.Database, SessionData);
			var result = gateway.GetEntrances(objectId);

			return new ValueTask<int[]>(result);
		}

		public override ValueTask<List<Guid>> GetExcludedLinks(int productStructureId, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new ProductStructuresGateway(session.Database, SessionData);
			var result = gateway.GetExcludedLinks(productStructureId);

			return new ValueTask<List<Guid>>(result);
		}

		public override ValueTask<List<string>> GetToleranceLetters(int group, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new TechnologyGateway(session.Database, SessionData);
			var result = gateway.GetToleranceLetters(group);

			return new ValueTask<List<string>>(result);
		}

		public override ValueTask<List<int>> GetToleranceDigits(int group, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new TechnologyGateway(session.Database, SessionData);
			var result = gateway.GetToleranceDigits(group);

			return new ValueTask<List<int>>(result);
		}

		public override ValueTask<List<int>> GetToleranceDigitsInUse(double dimension, string letter, int group, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new TechnologyGateway(session.Database, SessionData);
			// Uses the GetToleranceDigits overload that also takes the dimension and letter, which
			// narrows the list that GetToleranceDigits returns for the group alone.
			var result = gateway.GetToleranceDigits(dimension, letter, group);

			return new ValueTask<List<int>>(result);
		}

		public override ValueTask<Tolerance?> GetTolerance(double dimension, string letter, int digit, int group, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new TechnologyGateway(session.Database, SessionData);
			// Tolerance is nullable, so a dimension, letter, digit and group combination with no
			// match comes back as null rather than as a fault.
			var result = gateway.GetTolerance(dimension, letter, digit, group);

			return new ValueTask<Tolerance?>(result);
		}

		public override ValueTask<int> GetSelectionObjectRank(int referenceId, int objectId, string contextName, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			var gateway = new SelectionObjectsRankingGateway(session.Database, SessionData);
			var result = gateway.GetSelectionObjectRank(referenceId, objectId, contextName);

			return new ValueTask<int>(result);
		}

		public override async ValueTask GetLogs(
			LogManagerType type, LogLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The administrator check runs after the client session opens but before the log
			// reader is created, so a denied caller never reaches the log tables.
			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			using var reader = LogReader.Create(type, settings, session.Database, SessionData);

			await AppManager.Send(reader, response).ConfigureAwait(false);
		}

		public override ValueTask<DynamicData> GetLogFieldValue(LogManagerType type, long id, string fieldName, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			// Uses the LogReader.Create overload without load settings and reads a single field of
			// one log record by id.
			var result = LogReader.Create(type, session.Database, SessionData).GetLogFieldValue(id, fieldName);

			return new ValueTask<DynamicData>(result);
		}

		public override ValueTask WriteLogs(LogManagerType type, DynamicDataTable logs, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// Writing logs has no administrator check, unlike the reading, export, import and
			// cleaning calls.
			LogWriter.Write(type, logs, session.Database, SessionData);

			return default;
		}

		public override ValueTask ExportLog(ExportLogEventsSettings exportLogSettings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			var gateway = new ExportLogEventsGateway(session.Database, SessionData);
			gateway.ExportEvents(exportLogSettings);

			return default;
		}

		public override ValueTask ImportLog(ImportLogEventsSettings importLogSettings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			var gateway = new ImportLogEventsGateway(session.Database, SessionData);
			gateway.ImportEvents(importLogSettings);

			return default;
		}

		public override ValueTask CleanLogs(LogManagerType type, LogCleanSettings settings, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			// Cleaning runs inside a DatabaseSession scope, which is disposed before the client
			// session at method exit.
			using var databaseSession = new DatabaseSession(session.Database);

			var gateway = new CleanLogGateway(session.Database, SessionData);
			gateway.CleanLog(type, settings);

			return default;
		}

		public override async ValueTask GetCleanLogsHistory(
			LogManagerType type, LogLoadSettings settings, ResponseWriter<DynamicDataTable> response, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

			// The clean-history gateway is itself the reader handed to Send, and it is disposed
			// after streaming ends.
			using var reader = new CleanLogHistoryGateway(settings, session.Database, SessionData);
			await AppManager.Send(reader, response).ConfigureAwait(false);
		}

		public override ValueTask<ParameterInfo?> SaveParameterInfo(ParameterInfo info, ServerCallContext context)
		{
			using var session = new DatabaseClientMethodSession(SessionData, context);

			// The factory picks the gateway by ParameterInfoType, so each kind of parameter info
			// is saved by its own gateway.
			var gateway = ParametersGatewayFactory.Create(info.ParameterInfoType, session.Database, SessionData);
			var id = gateway.SaveParameterInfo(info);

			// An id above zero is re-read through the same gateway, so the client gets the stored
			// form back. Example: id 0 or a negative id returns null with no second read.
			var result = id > 0 ? gateway.GetParameter(id) : null;
			return new ValueTask<ParameterInfo?>(result);
		}
	}
}
