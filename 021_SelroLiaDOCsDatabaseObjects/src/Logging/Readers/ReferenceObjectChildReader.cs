/*
 * Reads the direct children of one object in a reference and appends each child's GUID and display
 * text to a ReferenceObjectDescription. The constructor loads the reference's parameter group and
 * its default parameter, plus the hierarchy group for complex hierarchies, so each reader is bound
 * to one reference. LoadChild picks a query by the reference's hierarchy type, and ReadChild turns
 * each result row into a child description. A reference with no hierarchy yields no children.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
	internal sealed class ReferenceObjectChildReader
	{
		private readonly DatabaseGateway _database;
		private readonly Int32 _referenceId;
		private readonly ClientSessionData _session;

		/// <summary>
		/// Set only when the reference has a complex hierarchy, and read only by
		/// CreateGetComplexChildQuery, which runs only in that case.
		/// </summary>
		private ParameterGroup _hierarchyGroup;
		private ParameterGroup _reference;
		/// <summary>
		/// Parameter whose value becomes each child's display text; its type selects how result
		/// column 1 is read.
		/// </summary>
		private ParameterInfo _defaultParameter;

		public ReferenceObjectChildReader(DatabaseGateway database, ClientSessionData session, Int32 referenceId)
		{
			_database = database;
			_session = session;

			_referenceId = referenceId;

			// Metadata is loaded once here, so repeated LoadChild calls on the same reader need no
			// further gateway lookups.
			Init();
		}

		/// <summary>
		/// Children are added to referenceObject.Child without clearing it, so calling this twice
		/// for the same object lists its children twice.
		/// </summary>
		public void LoadChild(Int32 objectId, ReferenceObjectDescription referenceObject)
		{
			switch (_reference.HierarchyType)
			{
				case ParameterGroupHierarchyType.None:
					break;
				case ParameterGroupHierarchyType.Simple:
				{
					var getSimpleChildQuery = CreateGetSimpleChildQuery(objectId);
					ReadChild(getSimpleChildQuery, referenceObject);
					break;
				}
				case ParameterGroupHierarchyType.Complex:
				{
					var getComplexChildQuery = CreateGetComplexChildQuery(objectId);
					ReadChild(getComplexChildQuery, referenceObject);
					break;
				}
				default:
					throw new NotSupportedException(_reference.HierarchyType.ToString());
			}
		}

		/// <summary>
		/// In a complex hierarchy, the parent joins to link rows in the hierarchy group whose
		/// RELATION_ID holds the parent's ID, and each link's ID is the child row's ID. Parent,
		/// link and child must all be the last version and not deleted.
		/// </summary>
		private QueryBuilder CreateGetComplexChildQuery(Int32 objectId)
		{
			var getComplexChildQuery = SelectQueryBuilder.Create(_reference, "refParent", _database).
				AddField("refChild", Reserved.GUID_FIELD).
				AddField("refChild", _defaultParameter);

			getComplexChildQuery.AddJoin(_hierarchyGroup, "refLink", JoinType.LeftOuter).On
				.AddTerm("refLink", Reserved.RELATION_ID_FIELD, "=", "refParent", Reserved.ID_FIELD);

			getComplexChildQuery.AddJoin(_reference, "refChild", JoinType.LeftOuter).On
				.AddTerm("refChild", Reserved.ID_FIELD, "=", "refLink", Reserved.ID_FIELD);

			// родительский объект: общие условия
			getComplexChildQuery.Where.
				AddTerm("refParent", Reserved.ID_FIELD, "=", objectId).Parent.
				AddTerm("refParent", Reserved.LAST_VERSION_FIELD, "=", 1).Parent.
				AddTerm("refParent", Reserved.DELETED_FIELD, "=", 0);

			// связь: общие условия
			getComplexChildQuery.Where.
				AddTerm("refLink", Reserved.LAST_VERSION_FIELD, "=", 1).Parent.
				AddTerm("refLink", Reserved.DELETED_FIELD, "=", 0);

			// дочерний объект: общие условия
			getComplexChildQuery.Where.
				AddTerm("refChild", Reserved.LAST_VERSION_FIELD, "=", 1).Parent.
				AddTerm("refChild", Reserved.DELETED_FIELD, "=", 0);

			return getComplexChildQuery;
		}

		/// <summary>
		/// In a simple hierarchy, a child is a row of the same reference whose RELATION_ID holds
		/// the parent's ID.
		/// </summary>
		private QueryBuilder CreateGetSimpleChildQuery(Int32 objectId)
		{
			var getSimpleChildQuery = SelectQueryBuilder.Create(_reference, "refParent", _database).
				AddField("refChild", Reserved.GUID_FIELD).
				AddField("refChild", _defaultParameter);

			// As in the complex query, deleted child rows are filtered out below.
			getSimpleChildQuery.AddJoin(_reference, "refChild", JoinType.LeftOuter).On.
				AddTerm("refChild", Reserved.RELATION_ID_FIELD, "=", "refParent", Reserved.ID_FIELD);

			// Родительский объект: Общие условия
			getSimpleChildQuery.Where.
				AddTerm("refParent", Reserved.ID_FIELD, "=", objectId).Parent.
				AddTerm("refParent", Reserved.LAST_VERSION_FIELD, "=", 1);

			// Дочерний объект: Общие условия
			getSimpleChildQuery.Where.
				AddTerm("refChild", Reserved.LAST_VERSION_FIELD, "=", 1).Parent.
				AddTerm("refChild", Reserved.DELETED_FIELD, "=", 0);

			return getSimpleChildQuery;
		}

		private void ReadChild(QueryBuilder getChildQuery, ReferenceObjectDescription referenceObject)
		{
			using (var reader = getChildQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column order follows the AddField calls: column 0 is the child's GUID and
					// column 1 is the default parameter value.
					var id = reader.GetGuid(0);
					var value = ParameterTypeInfo.GetReadMethod(_defaultParameter.ParameterType).Invoke(reader, 1);

					// Interpolation turns a value of any parameter type into the text used as the
					// child's name.
					var valueString = $"{value}";

					var child = new ReferenceObjectDescription
					{
						ObjectDescription = new ObjectGuidNameDescription(valueString, id)
					};

					referenceObject.Child.Add(child);
				}
			}
		}

		private void Init()
		{
			var groupsGateway = new ParameterGroupsGateway(_database, _session);

			_reference = groupsGateway.GetParameterGroup(_referenceId, true);

			if (_reference.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				_hierarchyGroup = groupsGateway.GetHierarchyGroup(_referenceId);
			}

			var parametersGateway = new ParametersGateway(_database, _session);

			_defaultParameter = parametersGateway.GetParameter(_reference.DefaultParameterId);
		}
	}
}
