/*
 * Writes change-log entries for objects checked in through a packet operation, covering only
 * parameter groups that have data logging enabled. LogPacketOperationInfo keeps the packet's
 * groups that are also in the affected set and loads each one's full child tree with parameters.
 * It then passes every logging group in that tree with its checked-in objects to
 * WriteDesktopParameterGroupDataLog. That method reloads the objects' current data and stored
 * descriptions, builds one log context per object, and hands them all to the desktop data logger
 * in a single call. One LogSession is shared by every group logged in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	internal class DataLogWriteCheckinGateway : Gateway
	{
		public DataLogWriteCheckinGateway(Gateway gateway)
			: base(gateway)
		{
		}

		public void LogPacketOperationInfo(
			PacketOperationInfo checkedInGroups,
			ICollection<int> affectedParameterGroups,
			DataLogCheckinParameters checkinParameters)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
			LogSession logSession = new LogSession(Session);
			// Contains runs once per packet group, so its cost depends on the kind of collection
			// passed as affectedParameterGroups.
			IEnumerable<int> affectedCheckedInGroups = checkedInGroups.GetParameterGroups().Where(affectedParameterGroups.Contains);
			foreach (int changedGroupId in affectedCheckedInGroups)
			{
				// Loads all child groups with parameters, since the logged data and parameter ids
				// cover the whole tree.
				ParameterGroupCollection parameterGroupCollection = parameterGroupsGateway.GetParameterGroupTree(
						changedGroupId,
						LoadChildParameterGroupsMode.All,
						parameters: true);
				if (parameterGroupCollection == null)
				{
					continue;
				}

				IEnumerable<ParameterGroup> changedParameterGroups = parameterGroupCollection
					.Where(pg => pg.LogData);
				foreach (ParameterGroup parameterGroup in changedParameterGroups)
				{
					// Dependent objects are included. Groups with no checked-in objects in the
					// packet return null and are skipped.
					HashSet<int>? checkedGroupObjects = checkedInGroups.GetGroupObjects(parameterGroup.Id, withDependentObjects: true);
					if (checkedGroupObjects is not null)
					{
						WriteDesktopParameterGroupDataLog(parameterGroup, parameterGroupCollection, checkedGroupObjects, logSession, checkinParameters);
					}
				}
			}
		}

		private void WriteDesktopParameterGroupDataLog(
			ParameterGroup parameterGroup,
			ParameterGroupCollection parameterGroupCollection,
			IReadOnlyCollection<int> checkedInObjects,
			LogSession logSession,
			DataLogCheckinParameters checkinParameters)
		{
			// Checked before the LogData and empty checks, so a non-Desktop group throws even when
			// there would be nothing to log.
			if (!parameterGroup.SupportsDesktop)
			{
				throw new InvalidOperationException("Parameter group does not support Desktop mode");
			}

			if (!parameterGroup.LogData || checkedInObjects.Count == 0)
			{
				return;
			}

			ReferenceObjectDescriptionReader descriptionReader = new ReferenceObjectDescriptionReader(Database, Session, parameterGroup.Id);

			// Collects the parameter ids of every group in the tree, so the reload below fetches
			// all logged values.
			List<int> parameterGroupParameterIds = parameterGroupCollection
				.SelectMany(pgc => pgc.Parameters.Select(p => p.Key.Id))
				.ToList();
			DataLogParameterGroup logParameterGroup = new DataLogParameterGroup(parameterGroup, parameterGroupCollection);
			ReferenceGateway referenceGateway = new ReferenceGateway(this, parameterGroup);
			// Deleted objects are excluded and only the listed states are loaded.
			DataLoadSettings loadSettings = new DataLoadSettings
			{
				Deleted = DeletedLoadSettings.NotLoad,
				SearchTerms = new TermGroup(TermGroupItemType.Default),
				States = new List<ReferenceDataObject.States>
				{
					ReferenceDataObject.States.Normal,
					ReferenceDataObject.States.New,
					ReferenceDataObject.States.Modified,
					ReferenceDataObject.States.Modified,
				},
				LoadVersion = -1,
			};
			loadSettings.SearchTerms.AddTerm(parameterGroup.Id, SystemFields.ObjectID, OperationType.IsOneOf, checkedInObjects);
			loadSettings.LoadParameters.Groups.Add(parameterGroup.Id);
			loadSettings.LoadParameters.Parameters.AddRange(parameterGroupParameterIds);

			// The result is cast to List and its count compared with the ids asked for. If any
			// checked-in object is filtered out, for example as deleted, the whole group's logging
			// throws.
			List<ReferenceDataObject> checkedObjectsData = (List<ReferenceDataObject>)referenceGateway.GetReferenceData(loadSettings, -1, 0, false);
			if (checkedObjectsData.Count != checkedInObjects.Count)
			{
				throw new InvalidOperationException("checkedObjectsData.Count != checkedInObjects.Count");
			}
			
			List<(DataLogContext logContext, ReferenceObjectDescription objectDescription, DataLogCheckinParameters checkinParameters)> values
				= new List<(DataLogContext, ReferenceObjectDescription, DataLogCheckinParameters)>(checkedObjectsData.Count);

			// Descriptions are read for each object's loaded version and keyed by object id. A
			// missing id makes the indexer below throw KeyNotFoundException.
			List<ObjectVersion> objectsVersions = checkedObjectsData.Select(o => new ObjectVersion(o.Key.Id, o.Version)).ToList();
			Dictionary<int, ReferenceObjectDescription> checkedInReferenceObjectsData = descriptionReader.GetReferenceObjects(objectsVersions);
			foreach (ReferenceDataObject dataObject in checkedObjectsData)
			{
				ReferenceObjectDescription objectDescription = checkedInReferenceObjectsData[dataObject.Key.Id];
				// Each object is logged with its own class, taken from ClassesCache, but all share
				// one parameter group, session and set of check-in parameters.
				LogClassObject classObject = new LogClassObject(ClassesCache.GetOrAdd(dataObject.ClassId));
				DataLogContext dataLogContext = new DataLogContext(logParameterGroup, classObject, logSession, ObjectActionDateTimeProvider, EventGuidProvider);
				values.Add((dataLogContext, objectDescription, checkinParameters));
			}

			new DataLoggerDesktopActions().LogEventCheckinObjects(values);
		}
	}
}
