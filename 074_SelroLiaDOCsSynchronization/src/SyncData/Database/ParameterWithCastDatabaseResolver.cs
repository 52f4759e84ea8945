/*
 * Casts parameter values for database writing in two steps. The value is first converted into the
 * internal representation for the field's language type. That result is then converted into the
 * SQL form produced by DatabaseWriteHelper.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData.DOCs.Parameters;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class ParameterWithCastDatabaseResolver : ParameterWithCastResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		private readonly Type _languageType;

		public ParameterWithCastDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, ParameterPerformer performer)
			: base(resolver, group, propertyInfo, performer)
		{
			// The language type is resolved once here and reused by every CastValue call.
			this._languageType = propertyInfo.Type.GetLanguageType();
		}

		/// <summary>
		/// The order is required: DatabaseWriteHelper receives the value already cast by
		/// ParameterValueAssistant, not the raw input.
		/// </summary>
		protected override object CastValue(object value)
		{
			// Экспорт во внутренний формат
			value = SelroLia.DOCs.Synchronization.Extensions.ParameterValues.ParameterValueAssistant.CastValue(value, this._languageType);
			// Экспорт в SQL формат
			return DatabaseWriteHelper.GetPropertyValue(this._languageType, value);
		}
	}
}
