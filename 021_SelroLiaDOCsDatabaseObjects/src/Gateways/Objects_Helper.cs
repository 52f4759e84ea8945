using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Содержит методы для работы с объектами.
	/// </summary>
	public static class Objects_Helper
	{
		#region Public methods

		/// <summary>
		/// Получает значение указанного поля указанного объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="referenceID">Идентификатор справочника.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <param name="fieldName">Код поля или его алиас.</param>
		/// <param name="defValue">Возвращаемое значение по умолчанию, в случае ошибки или отсутствия указанного параметра.</param>
		/// <returns>Значение указанного поля указанного объекта, defValue - в случае ошибки или отсутствия указанного параметра.</returns>
		public static object GetObjectFieldValue(DatabaseGateway database, int referenceID, int objectID, string fieldName, object defValue = null)
		{
			// Zero ids and a blank field name are treated as "nothing to look up", so the caller
			// gets defValue without any query being built.
			if (database == null || referenceID == 0 || objectID == 0 || string.IsNullOrWhiteSpace(fieldName))
				return defValue;

			// Only a reference found by this id can supply the table to query; an unknown id
			// yields defValue rather than an exception.
			ParameterGroup reference = new ParameterGroupsGateway(database, null).GetParameterGroup(referenceID, false, true);
			if (reference == null)
				return defValue;

			// At most one row is read and only the requested field is selected, filtered by the
			// object id; ExecuteScalar returns the first column of that row.
			SelectQueryBuilder q = SelectQueryBuilder.Create(reference, database);
			q.Top = 1;
			q.AddField(database.GetFieldName(fieldName));
			q.Where.AddTerm(SystemFields.ObjectId, "=", objectID);

			// When no row matches, this returns whatever ExecuteScalar gives for an empty result,
			// not defValue, so callers must handle null or DBNull themselves.
			return q.ExecuteScalar();
		}

		/// <summary>
		/// Получает значение указанного поля указанного объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="reference">Справочник, в котором находится объект.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <param name="fieldName">Код поля или его алиас.</param>
		/// <param name="defValue">Возвращаемое значение по умолчанию, в случае ошибки или отсутствия указанного параметра.</param>
		/// <returns>Значение указанного поля указанного объекта, defValue - в случае ошибки или отсутствия указанного параметра.</returns>
		public static object GetObjectFieldValue(DatabaseGateway database, ParameterGroup reference, int objectID, string fieldName, object defValue = null)
		{
			// Groups that are not of type Reference are rejected here, because only a reference
			// holds objects addressable by object id.
			if (database == null || reference == null || reference.GroupType != ParameterGroupType.Reference || objectID == 0 || string.IsNullOrWhiteSpace(fieldName))
				return defValue;

			SelectQueryBuilder q = SelectQueryBuilder.Create(reference, database);
			q.Top = 1;
			q.AddField(database.GetFieldName(fieldName));
			q.Where.AddTerm(SystemFields.ObjectId, "=", objectID);

			return q.ExecuteScalar();
		}

		/// <summary>
		/// Получает алиас объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="referenceID">Идентификатор справочника.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <returns>Алиас объекта, Guid.Empty, если алиас объекта не определён.</returns>
		public static Guid GetObjectGuid(DatabaseGateway database, int referenceID, int objectID)
		{
			// defValue is Guid.Empty, and GetGuidValue falls back to Guid.Empty as well, so a
			// missing object and an unset alias look the same to the caller.
			return ValuesHelper.GetGuidValue(GetObjectFieldValue(database, referenceID, objectID, SystemFields.__Alias__.ToString(), Guid.Empty), Guid.Empty);
		}

		/// <summary>
		/// Получает алиас объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="reference">Справочник, в котором находится объект.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <returns>Алиас объекта, Guid.Empty если алиас объекта не определён.</returns>
		public static Guid GetObjectGuid(DatabaseGateway database, ParameterGroup reference, int objectID)
		{
			return ValuesHelper.GetGuidValue(GetObjectFieldValue(database, reference, objectID, SystemFields.__Alias__.ToString(), Guid.Empty), Guid.Empty);
		}

		/// <summary>
		/// Получает идентификатор ACL объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="referenceID">Идентификатор справочника.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <returns>Идентификатор ACL объекта, в случае ошибки возвращает 0.</returns>
		public static int GetObjectAccessID(DatabaseGateway database, int referenceID, int objectID)
		{
			if (database == null || referenceID == 0 || objectID == 0)
				return 0;

			ParameterGroupsGateway parameterGroupsProvider = new ParameterGroupsGateway(database, null);
			ParameterGroup reference = parameterGroupsProvider.GetParameterGroup(referenceID, false, true);
			// Bit 1 of CheckAccess marks references that keep a per-object ACL; for others the
			// access id is reported as 0 without querying.
			if (reference == null || (reference.CheckAccess & 1) != 1)
				return 0;

			SelectQueryBuilder q = SelectQueryBuilder.Create(reference, database);
			q.Top = 1;
			q.AddField(SystemFields.AccessId);
			q.Where.AddTerm(SystemFields.ObjectId, "=", objectID);

			return q.ExecuteInt();
		}

		/// <summary>
		/// Получает идентификатор автора объекта.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="referenceID">Идентификатор справочника.</param>
		/// <param name="objectID">Идентификатор объекта справочника.</param>
		/// <returns>Идентификатор автора объекта, в случае ошибки возвращает 0.</returns>
		public static int GetObjectAuthorID(DatabaseGateway database, int referenceID, int objectID)
		{
			if (objectID == 0)
				return 0;

			// The field is read as a boxed value; only a genuine int counts, so a creator id
			// stored in another numeric type also yields 0.
			object value = GetObjectFieldValue(database, referenceID, objectID, SystemFields.CreatorId.ToString(), 0);
			if (value == null || value == DBNull.Value || !(value is int))
				return 0;

			return Convert.ToInt32(value);
		}

		#endregion
	}
}
