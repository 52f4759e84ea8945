using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper
{
	/// <summary>
	/// Chained helpers for CREATE INDEX; each method returns the same query so that calls can be
	/// chained.
	/// </summary>
	public static class CreateIndexFluentApi
	{
		public static TQuery SetUnique<TQuery>(this TQuery query, bool unique = true)
			where TQuery : CreateIndexQuery
		{
			query.Unique = unique;
			return query;
		}

		public static TQuery SetClustered<TQuery>(this TQuery query, bool clustered = true)
			where TQuery : CreateIndexQuery
		{
			query.Clustered = clustered;
			return query;
		}

		/// <summary>
		/// Adds the specified field to the index.
		/// </summary>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddField<TQuery>(this TQuery query, string name)
			where TQuery : CreateIndexQuery
		{
			// Without an explicit order the field keeps the engine's default order, and nulls are
			// not sorted last.
			query.AddField(query.Database.Naming.GetName(name), SortOrder.Unspecified, false);
			return query;
		}

		/// <summary>
		/// Adds the specified field to the index.
		/// </summary>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name)
			where TQuery : CreateIndexQuery
			where TEnum : Enum
		{
			query.AddField(query.Database.Naming.GetName(name), SortOrder.Unspecified, false);
			return query;
		}

		/// <summary>
		/// Adds the specified field to the index.
		/// </summary>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddField<TQuery>(this TQuery query, string name, SortOrder sortOrder, bool nullsLast = false)
			where TQuery : CreateIndexQuery
		{
			query.AddField(query.Database.Naming.GetName(name), sortOrder, nullsLast);
			return query;
		}

		/// <summary>
		/// Adds the specified field to the index.
		/// </summary>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, SortOrder sortOrder, bool nullsLast = false)
			where TQuery : CreateIndexQuery
			where TEnum : Enum
		{
			query.AddField(query.Database.Naming.GetName(name), sortOrder, nullsLast);
			return query;
		}

		/// <summary>
		/// Adds the specified fields to the index.
		/// </summary>
		/// <param name="names">The names of the fields. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddFields<TQuery>(this TQuery query, params string[] names)
			where TQuery : CreateIndexQuery
		{
			var naming = query.Database.Naming;
			// Fields are added in the order given, which sets the column order within the index.
			foreach (var name in names)
				query.AddField(naming.GetName(name), SortOrder.Unspecified, false);
			return query;
		}

		/// <summary>
		/// Adds the specified fields to the index.
		/// </summary>
		/// <param name="names">The names of the fields. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery AddFields<TQuery, TEnum>(this TQuery query, params TEnum[] names)
			where TQuery : CreateIndexQuery
			where TEnum : Enum
		{
			var naming = query.Database.Naming;
			foreach (var name in names)
				query.AddField(naming.GetName(name), SortOrder.Unspecified, false);
			return query;
		}

		/// <summary>
		/// These names are passed on as they are, with no naming conversion, unlike the other
		/// AddFields overloads.
		/// </summary>
		public static TQuery AddFields<TQuery>(this TQuery query, IEnumerable<IndexFieldInfo> fields)
			where TQuery : CreateIndexQuery
		{
			foreach (var field in fields)
				query.AddField(field.Name, field.SortOrder, field.NullsLast);
			return query;	
		}

		/// <summary>
		/// Adds the included field to index.
		/// </summary>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddIncludingField<TQuery>(this TQuery query, string name)
			where TQuery : CreateIndexQuery
		{
			query.AddIncludingField(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Adds the included field to index.
		/// </summary>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery AddIncludingField<TQuery, TEnum>(this TQuery query, TEnum name)
			where TQuery : CreateIndexQuery
			where TEnum : Enum
		{
			query.AddIncludingField(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Adds included fields to index.
		/// </summary>
		/// <param name="names">The names of the fields. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddIncludingFields<TQuery>(this TQuery query, params string[] names)
			where TQuery : CreateIndexQuery
		{
			var naming = query.Database.Naming;
			// Included fields are added in the order given, each converted with the database
			// naming.
			foreach (var name in names)
				query.AddIncludingField(naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Adds included fields to index.
		/// </summary>
		/// <param name="names">The names of the fields. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery AddIncludingFields<TQuery>(this TQuery query, IEnumerable<string> names)
			where TQuery : CreateIndexQuery
		{
			var naming = query.Database.Naming;
			foreach (var name in names)
				query.AddIncludingField(naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Adds included fields to index.
		/// </summary>
		/// <param name="names">The names of the fields. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery AddIncludingFields<TQuery, TEnum>(this TQuery query, params TEnum[] names)
			where TQuery : CreateIndexQuery
			where TEnum : Enum
		{
			var naming = query.Database.Naming;
			foreach (var name in names)
				query.AddIncludingField(naming.GetName(name));
			return query;
		}
	}
}
