using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper
{
	/// <summary>
	/// Adds existence checks to queries that support them by joining the target alias to the data
	/// alias on equally named fields.
	/// </summary>
	public static class DeleteQueryFluentApi
	{
		/// <summary>
		/// Adds a check for the existence of data. The table containing the data for the presence check is a result of selection from one table.
		/// </summary>
		/// <param name="joinFields">The list of field names to join to. At least one field must be specified. The order in which they will be added to the query text depends on the order of the field names defined in the <see paramref="joinFields"/> parameter. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery CheckExistence<TQuery>(this TQuery query, params string[] joinFields)
			where TQuery : ISupportCheckExistence
		{
			// An empty list throws here, because the first field is needed to create the join.
			if (joinFields.Length == 0)
				throw new ArgumentNullException(nameof(joinFields));
			
			var name = query.Database.Naming.GetName(joinFields[0]);
			// Only the first field is passed when the join is created; every field, the first one
			// included, then adds an equality condition.
			var join = query.AddCheckExistenceJoin(name);
			// The same converted name is used on both sides, so the fields must have the same name
			// in the target and in the data source.
			join.On.WithRawTerm(Naming.GetRawNameWithAlias(query.Alias, name), Oper.Equal, Naming.GetRawNameWithAlias(query.DataAlias, name));
			
			for (var i = 1; i < joinFields.Length; i++)
			{
				name = query.Database.Naming.GetName(joinFields[i]);
				join.On.WithRawTerm(Naming.GetRawNameWithAlias(query.Alias, name), Oper.Equal, Naming.GetRawNameWithAlias(query.DataAlias, name));
			}

			return query;
		}

		/// <summary>
		/// Adds a check for the existence of data. The table containing the data for the presence check is a result of selection from one table.
		/// </summary>
		/// <param name="joinFields">The list of field names to join to. At least one field must be specified. The order in which they will be added to the query text depends on the order of the field names defined in the <see paramref="joinFields"/> parameter. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery CheckExistence<TQuery, TEnum>(this TQuery query, params TEnum[] joinFields)
			where TQuery : ISupportCheckExistence
			where TEnum : Enum
		{
			// An empty list throws here, because the first field is needed to create the join.
			if (joinFields.Length == 0)
				throw new ArgumentNullException(nameof(joinFields));
			
			var name = query.Database.Naming.GetName(joinFields[0]);
			var join = query.AddCheckExistenceJoin(name);
			// The same converted name is used on both sides, so the fields must have the same name
			// in the target and in the data source.
			join.On.WithRawTerm(Naming.GetRawNameWithAlias(query.Alias, name), Oper.Equal, Naming.GetRawNameWithAlias(query.DataAlias, name));
			
			for (var i = 1; i < joinFields.Length; i++)
			{
				name = query.Database.Naming.GetName(joinFields[i]);
				join.On.WithRawTerm(Naming.GetRawNameWithAlias(query.Alias, name), Oper.Equal, Naming.GetRawNameWithAlias(query.DataAlias, name));
			}

			return query;
		}
	}
}
