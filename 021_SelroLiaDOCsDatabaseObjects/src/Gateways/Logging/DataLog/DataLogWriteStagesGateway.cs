/*
 * Writes a data-log entry recording a stage change for a set of objects in one parameter group. It
 * first queries each object's Guid, default parameter value and class Guid and name, wraps them as
 * reference object descriptions, then passes them to DataLoggerStages together with a context
 * built from the session and the inherited date-time and event Guid providers.
 */
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Loggers.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog
{
	internal class DataLogWriteStagesGateway : Gateway
	{
		/// <summary>
		/// Every query and log entry this gateway makes is scoped to this one group.
		/// </summary>
		private readonly ParameterGroup _parameterGroup;

		/// <exclude />
		public DataLogWriteStagesGateway(Gateway parentGateway, ParameterGroup parameterGroup)
			: base(parentGateway)
		{
			_parameterGroup = parameterGroup;
		}

		public void LogUpdateObjectStage(Data.Stages.Stage stage, List<int> objects)
		{
			// No class object is given, so the context carries LogClassObject.Empty and the class
			// of each object comes from the query instead.
			var dataLogContext = new DataLogContext(new DataLogParameterGroup(_parameterGroup), LogClassObject.Empty,
				new LogSession(Session), ObjectActionDateTimeProvider, EventGuidProvider);

			var objectDescriptions = GetObjectsDescription(objects);
			var dataLogger = new DataLoggerStages();
			dataLogger.LogUpdateObjectsStage(dataLogContext, stage, objectDescriptions);
		}

		private IReadOnlyCollection<ReferenceObjectDescription> GetObjectsDescription(List<int> objects)
		{
			var statusesParameter = new ParametersGateway(this).GetParameter(_parameterGroup.DefaultParameterId);

			// The alias comes from the group key id, e.g. id 12 gives "r_12".
			var objectParameterName = $"r_{_parameterGroup.Key.Id}";
			var queryBuilder = SelectQueryBuilder.Create(_parameterGroup, objectParameterName, Database)
				.AddField(objectParameterName, SystemFields.Guid)
				.AddField(objectParameterName, statusesParameter)
				.AddField("classes", Fields.Classes.Guid)
				.AddField("classes", Fields.Classes.Name)
				.WithOneOfTerm(objectParameterName, SystemFields.PrimaryKey, objects);
			
			queryBuilder
				.AddJoin(SystemTables.Classes, "classes", JoinType.LeftOuter).On.AddTerm("classes", Fields.Classes.PK, "=",
					objectParameterName, SystemFields.Class);
			// Distinct collapses duplicate rows the class join may produce for the same object.
			queryBuilder.Distinct = true;

			// Column ordinals follow the AddField order: 0 object Guid, 1 default parameter value,
			// 2 class Guid, 3 class name.
			var objectDescriptions = new List<ReferenceObjectDescription>(objects.Count);
			using (DbDataReader reader = queryBuilder.ExecuteReader())
			{
				while (reader.Read())
				{
					// The default parameter value, converted to text, serves as the object name in
					// the description.
					objectDescriptions.Add(new ReferenceObjectDescription
					{
						ObjectDescription = new ObjectGuidNameDescription(reader.GetValue(1).ToString(), reader.GetGuid(0)),
						ClassDescription = new ObjectClassGuidNameDescription(reader.GetString(3), reader.GetGuid(2)),
						ReferenceGuid = _parameterGroup.Key.Guid,
						ReferenceName = _parameterGroup.Caption
					});
				}
			}

			return objectDescriptions;
		}
	}
}
