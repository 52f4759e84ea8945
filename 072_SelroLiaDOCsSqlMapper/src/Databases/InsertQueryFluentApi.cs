/*
 * Extension methods that build an insert query fluently by adding returning fields, optionally
 * with a callback that reads each returned value into the result, and by setting an output table
 * name. Every string or enum name goes through the query's database naming to get the identifier
 * actually used. Each method changes the given query and returns that same instance for chaining.
 */
namespace SelroLia.DOCs.SqlMapper.Databases
{
	using System;
	using Queries;

	public static class InsertQueryFluentApi
	{
		#region AddReturningField
		#region without read value function
		/// <summary>
		/// Being generic over TQuery keeps the caller's derived query type through the chain
		/// instead of narrowing it to InsertQuery.
		/// </summary>
		public static TQuery AddReturningField<TQuery>(this TQuery query, string name) where TQuery : InsertQuery
		{
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));

			return query;
		}

		public static TQuery AddReturningField<TQuery, TEnum>(this TQuery query, TEnum name) where TQuery : InsertQuery where TEnum : Enum
		{
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));

			return query;
		}
		#endregion

		#region multipe
		public static TQuery AddReturningFields<TQuery>(this TQuery query, params string[] names) where TQuery : InsertQuery
		{
			// An empty array adds nothing, and a null array throws when enumerated.
			foreach (var name in names)
				query.AddReturningFieldCore(query.Database.Naming.GetName(name));

			return query;
		}
		
		public static TQuery AddReturningFields<TQuery, TEnum>(this TQuery query, params TEnum[] names) where TQuery : InsertQuery where TEnum : Enum
		{
			foreach (var name in names)
				query.AddReturningFieldCore(query.Database.Naming.GetName(name));

			return query;
		}
		#endregion

		#region with read value function
		/// <summary>
		/// The field and its read action are registered together in one call, field first.
		/// </summary>
		public static InsertQuery<TResult> AddReturningField<TResult, T>(this InsertQuery<TResult> query, string name, Action<TResult, T> readField)
		{
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			query.AddReadAction(readField);

			return query;
		}

		public static InsertQuery<TResult> AddReturningField<TResult, T, TEnum>(this InsertQuery<TResult> query, TEnum name, Action<TResult, T> readField) where TEnum : Enum
		{
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			query.AddReadAction(readField);

			return query;
		}
		#endregion
		#endregion

		#region SetOutputTableName	
		public static TQuery SetOutputTableName<TQuery>(this TQuery query, string outputTableName) where TQuery : InsertQuery
		{
			// A null name skips naming translation and clears the output table name.
			query.OutputTableName = outputTableName != null ? query.Database.Naming.GetName(outputTableName) : null;

			return query;
		}

		public static TQuery SetOutputTableName<TQuery, TEnum>(this TQuery query, TEnum outputTableName) where TQuery : InsertQuery where TEnum : Enum
		{
			query.OutputTableName = outputTableName != null ? query.Database.Naming.GetName(outputTableName) : null;

			return query;
		}
		#endregion
	}
}
