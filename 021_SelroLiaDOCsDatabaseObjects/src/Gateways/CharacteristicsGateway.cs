/*
 * Reads characteristic metadata and usage records from the database through query builders.
 * GetCharacteristicDataType selects one column from the characteristic class table by id, while
 * the usage methods share one builder that CreateCharacteristicsUsageQueryBuilder creates from the
 * characteristic-objects parameter group. FindCharacteristicUsages reads every row into a list,
 * and the two existence checks switch the same query into existence mode and take a single boolean
 * instead.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Characteristics;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class CharacteristicsGateway : Gateway
	{
        /// <summary>
        /// Logical names are mapped through Database.Naming before use, so the physical table and
        /// column names may differ from these constants.
        /// </summary>
        private const string _characteristicClassTableName = "CharacteristicClass";

        private const string _dataTypeColumnName = "DataType";

		public CharacteristicsGateway(DatabaseGateway database, ClientSessionData session = null )
        : base( database, session)
		{
		}

        /// <summary>
        /// Reuses the database and session of the reference gateway, so both gateways work against
        /// the same connection context.
        /// </summary>
        public CharacteristicsGateway(ReferenceGateway gateway) : this(gateway.Database, gateway.Session)
        {
        }

		public int GetCharacteristicDataType(int characteristicTypeId)
		{
            string table = this.Database.Naming.GetTableName(_characteristicClassTableName);
            string field = this.Database.Naming.GetFieldName(_dataTypeColumnName);

            // Selects only the DataType field, filtered by the system Id equal to
            // characteristicTypeId; the And operator has no effect with a single term.
            Query query = (Query)SelectQueryBuilder
                .Create(table, Database)
                .AddField(table, field)
                .WithTerm(SystemFields.Id, OperationType.Equal, characteristicTypeId, LogicalOperatorType.And);

			int dataType = query.ExecuteInt(true);

			return dataType;
		}

        public List<CharacteristicUsageData> FindCharacteristicUsages(int characteristicId)
        {
            List<CharacteristicUsageData> characteristicUsages = new List<CharacteristicUsageData>();
            // The reader is fully consumed and disposed inside the session scope, before the
            // session itself is disposed.
            using (Database.CreateSession())
			{
                CharacteristicsUsageQueryBuilder builder = CreateCharacteristicsUsageQueryBuilder();
                using (DbDataReader reader = ((Query)builder.BuildSelectCharacteristicsUsageQuery(characteristicId)).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by ordinal 0 to 3, so this order must match the field
                        // order of the select the builder produces.
                        characteristicUsages.Add(new CharacteristicUsageData
                        {
                            CharacteristicId = reader.GetInt32(0),
                            LinkGroupId = reader.GetInt32(1),
                            ObjectId = reader.GetInt32(2),
                            ClassId = reader.GetInt32(3)
                        });
                    }
				}
            }
            // Returns an empty list, not null, when no usages are found.
            return characteristicUsages;
        }

        public bool IsCharacteristicUsagesExist(int characteristicId)
        {
            CharacteristicsUsageQueryBuilder builder = CreateCharacteristicsUsageQueryBuilder();
            return ((Query)builder.BuildSelectCharacteristicsUsageQuery(characteristicId).SetSelectMode(SelectMode.CheckExistence)).ExecuteScalar<bool>(true);
        }

        /// <summary>
        /// Same check as above, run as one query over a set of ids rather than one query per id.
        /// </summary>
        public bool IsCharacteristicUsagesExist(IEnumerable<int> characteristicIds)
        {
            CharacteristicsUsageQueryBuilder builder = CreateCharacteristicsUsageQueryBuilder();
            return ((Query)builder.BuildSelectCharacteristicsUsageQuery(characteristicIds).SetSelectMode(SelectMode.CheckExistence)).ExecuteScalar<bool>(true);
        }

        /// <summary>
        /// Loads the parameter group on every call, so each usage query also pays for this lookup.
        /// </summary>
        private CharacteristicsUsageQueryBuilder CreateCharacteristicsUsageQueryBuilder()
        {
            System.Guid characteristicsParameterGroupGuid = SelroLia.DOCs.Common.SystemParameterGroups.CharacteristicObjects;
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, Session);
            ParameterGroup characteristicsParameterGroup = parameterGroupsGateway.GetParameterGroup(characteristicsParameterGroupGuid, true, false, true, true);

            CharacteristicsUsageQueryBuilder builder = new CharacteristicsUsageQueryBuilder(Database, characteristicsParameterGroup);
            return builder;
        }
    }
}
