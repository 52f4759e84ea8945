using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Шлюз, осуществляющий добавление, изменение и чтение типов подписей
	/// </summary>
	public class SignatureTypeGateway : Gateway
	{
		private const string _signatureTypesAlias = "s";

		/// <summary>
		/// Создаёт новый экземпляр шлюза для работы с типами подписей
		/// </summary>
		/// <param name="database">База данных, в рамках которой происходит работа с данным шлюзом</param>
		/// <param name="session">Сессия в рамках операции производится работа с данным шлюзом</param>
		public SignatureTypeGateway(DatabaseGateway database, ClientSessionData session) : base(database, session) { }

		/// <summary>
		/// Создаёт новый экземпляр шлюза для работы с типами подписей в рамках уже работающего шлюза
		/// </summary>
		/// <param name="gateway">Шлюз в рамках которого создаётся данный шлюз</param>
		public SignatureTypeGateway(Gateway gateway) : base(gateway) { }

		/// <summary>
		/// Получает список всех типов подписей
		/// </summary>
		/// <returns>Список всех типов подписей</returns>
		public List<SignatureType> GetSignatureTypes()
		{
			return GetSignatureTypes(0);
		}

		/// <summary>
		/// A parameterGroupId of 0 or less returns all types. A positive id keeps only the types
		/// linked to that group through an inner join.
		/// </summary>
		public List<SignatureType> GetSignatureTypes(int parameterGroupId)
		{
			// If either column is missing from the schema, an empty list is returned instead of
			// running a query that would fail.
			if (!_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroupsSignatureTypes, Fields.ParameterGroupsSignatureTypes.ParameterGroupID) ||
				!_columnsCache.CheckColumnExists(Database, SystemTables.SignatureTypes, Fields.SignatureTypes.PK))
			{
				return new List<SignatureType>();
			}

			// Maps each selected field to its column ordinal in the reader. The capacity is the
			// number of fields in the enum.
			Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>((int)AdvancedEnumsExtensions.EnumHelper<Fields.SignatureTypes>.Count);

			SelectQueryBuilder query = BuildGetSignatureTypesQuery(fieldsOrders);

			if (parameterGroupId > 0)
			{
				Join innerJoin = query.AddJoin(SystemTables.ParameterGroupsSignatureTypes, "r", JoinType.Inner);

				innerJoin.On.AddTerm(_signatureTypesAlias, Fields.SignatureTypes.PK, _equal, "r", Fields.ParameterGroupsSignatureTypes.SignatureTypeID);
				innerJoin.On.AddTerm("r", Fields.ParameterGroupsSignatureTypes.ParameterGroupID, _equal, parameterGroupId);
			}

			return ReadSignatureTypes(query, fieldsOrders);
		}

		/// <summary>
		/// Получает тип подписи по его уникальному глобальному идентификатору
		/// </summary>
		/// <param name="signatureGuid">Уникальный глобальный идентификатор типа подписи</param>
		/// <returns>Тип подписи, имеющий соответствующий уникальный глобальный идентификатор или <see langword="null" />, если объект не найден</returns>
		public SignatureType GetSignatureType(Guid signatureGuid)
		{
			return GetSignatureType(new GuidKey(signatureGuid));
		}

		public SignatureType GetSignatureType(int signatureTypeId)
		{
			return GetSignatureType(new GuidKey(signatureTypeId));
		}

		public SignatureType GetSignatureType(GuidKey key)
		{
			Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>((int)AdvancedEnumsExtensions.EnumHelper<Fields.SignatureTypes>.Count);

			SelectQueryBuilder query = BuildGetSignatureTypesQuery(fieldsOrders);

			query.Top = 1;

			// Matches on Id or Guid, whichever the key carries.
			query.AddKeyTerm(key, Fields.SignatureTypes.PK, Fields.SignatureTypes.Guid);

			return ReadSignatureTypes(query, fieldsOrders).FirstOrDefault();
		}

		public SignatureType FindSignatureType(string name)
		{
			Dictionary<Enum, int> fieldsOrders = new Dictionary<Enum, int>((int)AdvancedEnumsExtensions.EnumHelper<Fields.SignatureTypes>.Count);

			SelectQueryBuilder query = BuildGetSignatureTypesQuery(fieldsOrders);

			// The search text is escaped and limited to 255 characters.
			string name2 = (string)query.Escape(name, 255);

			query.Top = 1;

			// Matches on a name containing the word, or also on the GUID when the text parses as
			// one.
			TermBlock whereTerms = query.Where.AddBlock(LogicalOperatorType.Or);

			whereTerms.AddTerm(Fields.Stages.Name, _like, name2);

			if (Guid.TryParse(name2, out Guid guid))
				whereTerms.AddTerm(Fields.Stages.Guid, _like, guid);

			return ReadSignatureTypes(query, fieldsOrders).FirstOrDefault();
		}

		/// <summary>
		/// Производит добавление типа подписи в базу данных
		/// </summary>
		/// <param name="signType">Добавляемый тип подписи</param>
		/// <returns>Ключ добавленного типа подписи</returns>
		public GuidKey AddSignatureType(SignatureType signType)
		{
			// A type without a name is not inserted, and null is returned.
			if (string.IsNullOrEmpty(signType.Name))
				return null;

			// A missing key or an empty Guid gets a new Guid, so every stored type has one.
			signType.Key ??= new GuidKey();

			if (signType.Key.Guid == Guid.Empty)
				signType.Key.Guid = Guid.NewGuid();

			InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.SignatureTypes, Database);

			insertQuery.ReturnIdentity = true;

			insertQuery.SetFieldValue(Fields.SignatureTypes.Guid, insertQuery.Escape(signType.Key.Guid));

			SetSignatureParameters(insertQuery, signType);

			// The identity must be stored before SetSignatureUsers, because user rows reference
			// Key.Id.
			signType.Key.Id = insertQuery.ExecuteInt();

			SetSignatureUsers(signType);

			// Null is returned when the insert yields no positive identity. The user rows have
			// already been written at this point.
			return signType.Key.Id > 0 ? signType.Key : null;
		}

		/// <summary>
		/// Производит изменение типа подписи в базе данных
		/// </summary>
		/// <param name="signType">Тип подписи с измененными данными</param>
		/// <returns><see langword="true" />, если тип подписи был изменен в базе данных, <see langword="false" />, если тип подписи не был изменен</returns>
		public bool EditSignatureType(SignatureType signType)
		{
			// Editing requires an existing positive id and a non-empty name. Otherwise nothing is
			// written.
			if (signType.Key == null ||
				signType.Key.Id <= 0 ||
				string.IsNullOrEmpty(signType.Name))
				return false;

			// Users are replaced before the update runs, so this happens even when the update
			// matches no row.
			SetSignatureUsers(signType);

			UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.SignatureTypes, Database);

			SetSignatureParameters(updateQuery, signType);

			updateQuery.Where.AddTerm(Fields.SignatureTypes.PK, _equal, signType.Key.Id);
			return updateQuery.ExecuteNonQuery() > 0;
		}

		/// <summary>
		/// Устанавливает для указанной группы параметров типы подписей, на которые записи в группе параметров могут ссылаться
		/// </summary>
		/// <param name="group">Группа параметров, для которой устанавливаются типы подписей</param>
		public void SetParameterGroupSignatureTypes(ParameterGroup group)
		{
			if (!_columnsCache.CheckColumnExists(Database, SystemTables.ParameterGroupsSignatureTypes, Fields.ParameterGroupsSignatureTypes.ParameterGroupID))
			{
				return;
			}

			// All existing links are deleted and then re-inserted. SignatureTypeIds takes
			// precedence over SignatureTypes. When both are null, the group is left with no links.
			DeleteQueryBuilder.Create(SystemTables.ParameterGroupsSignatureTypes, Database).WithTerm(Fields.ParameterGroupsSignatureTypes.ParameterGroupID, _equal, (int)group.Key.Id)
				.ExecuteNonQuery();

			IEnumerable<int> stIds = group.SignatureTypeIds ?? group.SignatureTypes?.Select(st => st.Key.Id);

			if (stIds != null)
			{
				foreach (int stId in stIds)
				{
					FieldValuesQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ParameterGroupsSignatureTypes, Database).
						SetFieldValue(Fields.ParameterGroupsSignatureTypes.SignatureTypeID, stId).
						SetFieldValue(Fields.ParameterGroupsSignatureTypes.ParameterGroupID, (int)group.Key.Id);

					// Skips the insert if the pair already exists, so repeated ids in the list add
					// only one row.
					insertQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.ParameterGroupsSignatureTypes, Database).AddField(Fields.ParameterGroupsSignatureTypes.ParameterGroupID).
						WithTerm(Fields.ParameterGroupsSignatureTypes.SignatureTypeID, _equal, stId).WithTerm(Fields.ParameterGroupsSignatureTypes.ParameterGroupID, _equal, (int)group.Key.Id);

					insertQuery.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Удаляет тип подписи из базы данных
		/// </summary>
		/// <param name="key">Идентификатор удаляемого типа подписей</param>
		/// <returns><see langword="true" />, если тип подписи был удален, <see langword="false" />, если тип подписи не был удалён</returns>
		public bool DelSignatureType(int key)
		{
			// Non-positive keys return false without querying.
			if (key <= 0)
			{
				return false;
			}

			return DeleteQueryBuilder.Create(SystemTables.SignatureTypes, Database).WithTerm(Fields.SignatureTypes.PK, _equal, key).ExecuteNonQuery() > 0;
		}

		/// <summary>
		/// Проверяет, используется ли тип подписи хотя бы в одной подписи
		/// </summary>
		/// <param name="key">Идентификатор проверяемого типа подписи</param>
		/// <returns><see langword="true" />, если существует хотя бы одна подпись данного типа, иначе - <see langword="false" /></returns>
		public bool IsSignatureTypeInUse(int key)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Signatures, Database);

			query.AddField(Fields.Signatures.PK);

			query.Top = 1;

			query.WithTerm(Fields.Signatures.SignatureID, _equal, key);

			// True when a matching signature row with a positive key exists.
			return query.ExecuteInt() > 0;
		}

		private static readonly string _equal = OperationType.Equal.GetOperation();
		private static readonly string _like = OperationType.Like.GetOperation();
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		private SelectQueryBuilder BuildGetSignatureTypesQuery(Dictionary<Enum, int> fieldsOrders)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.SignatureTypes, _signatureTypesAlias, Database);

			foreach (Fields.SignatureTypes field in AdvancedEnumsExtensions.EnumHelper<Fields.SignatureTypes>.AllValues)
			{
				// Only readable columns are selected, so ordinals depend on the schema. PK, Guid,
				// Name and Description are read by index without a check, so they must always be
				// readable.
				if (_columnsCache.CanReadFromField(query.Database, query.TableName, field))
				{
					query.AddField(field);

					AddFieldOrder(query, field, fieldsOrders);
				}
			}

			return query;
		}

		private static void AddFieldOrder(SelectQueryBuilder query, Enum field, Dictionary<Enum, int> fieldsOrders)
		{
			// The ordinal is FieldCount - 1, so this must be called right after AddField. Adding
			// the same field twice throws.
			fieldsOrders.Add(field, query.FieldCount - 1);
		}

		private List<SignatureType> ReadSignatureTypes(SelectQueryBuilder query, Dictionary<Enum, int> fieldsOrders)
		{
			List<SignatureType> result = new List<SignatureType>();

			using (DatabaseSession session = new DatabaseSession(Database))
			{
				using (var reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						int signTypeId = reader.GetInt32(fieldsOrders[Fields.SignatureTypes.PK]);
						Guid signTypeGuid = reader.GetGuid(fieldsOrders[Fields.SignatureTypes.Guid]);
						string name = reader.GetString(fieldsOrders[Fields.SignatureTypes.Name]);
						string description = reader.GetString(fieldsOrders[Fields.SignatureTypes.Description]);

						// When the UsersAccessType column is not selected, ListOnly is used as the
						// default.
						ItemListUseType usersAccesType = (ItemListUseType)(fieldsOrders.TryGetValue(Fields.SignatureTypes.UsersAccessType, out int usersAccesTypeCursor)
							? reader.GetInt32(usersAccesTypeCursor)
							: (int)ItemListUseType.ListOnly);

						SignatureType signatureType = new SignatureType { Key = new GuidKey(signTypeId, signTypeGuid), Name = name, Description = description, UsersAccessType = usersAccesType };

						result.Add(signatureType);
					}
				}
			}

			// Users for all loaded types are read in one second query and attached by type id.
			// ToDictionary throws if an id repeats.
			Dictionary<int, SignatureType> sTypes = result.ToDictionary(key => key.Key.Id, value => value);
			List<int> signIds = sTypes.Keys.ToList();

			SelectQueryBuilder userListQuery = SelectQueryBuilder.Create(SystemTables.SignatureTypeAccessUsers, Database);
			userListQuery.AddField(Fields.SignatureTypeAccessUsers.SignatureTypeID).AddField(Fields.SignatureTypeAccessUsers.UserGuid).
			WithOneOfTerm(Fields.SignatureTypeAccessUsers.SignatureTypeID, signIds);

			using (DatabaseSession session = new DatabaseSession(Database))
			{
				using (var reader = userListQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						// Ordinals 0 and 1 follow the AddField order on the user list query.
						int signatureTypeId = reader.GetInt32(0);
						Guid userGuid = reader.GetGuid(1);

						sTypes[signatureTypeId].UsersList.Add(userGuid);
					}
				}
			}

			return result;
		}

		private static void SetSignatureParameters(FieldValuesQueryBuilder queryBuilder, SignatureType signType)
		{
			// The name is trimmed and limited to 100 characters, and the description to 1000.
			queryBuilder.SetFieldValue(Fields.SignatureTypes.Name, queryBuilder.Escape(signType.Name.Trim(), 100));
			queryBuilder.SetFieldValue(Fields.SignatureTypes.Description, queryBuilder.Escape(signType.Description, 1000));
			queryBuilder.SetFieldValue(Fields.SignatureTypes.UsersAccessType, (int)signType.UsersAccessType);
		}

		private void SetSignatureUsers(SignatureType signType)
		{
			// Replaces the user list: all rows are deleted first. A null or empty UsersList leaves
			// the type with no users.
			DeleteQueryBuilder.Create(SystemTables.SignatureTypeAccessUsers, Database).WithTerm(Fields.SignatureTypeAccessUsers.SignatureTypeID, _equal, (int)signType.Key.Id)
				.ExecuteNonQuery();

			if (signType.UsersList?.Count > 0)
			{
				foreach (Guid user in signType.UsersList)
				{
					InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.SignatureTypeAccessUsers, Database);

					insertQuery
						.SetFieldValue(Fields.SignatureTypeAccessUsers.SignatureTypeID, (int)signType.Key.Id)
						.SetFieldValue(Fields.SignatureTypeAccessUsers.UserGuid, insertQuery.Escape(user)).ExecuteNonQuery();
				}
			}
		}
	}
}
