/*
 * Builds query terms that test whether a field's value is one of a given list, for four value
 * kinds: int, long, string and double. Each delegate wraps the caller's list in a
 * PgOneOfGenericTerm with the matching parameter type. It gives the term a fresh alias as its
 * table name and passes on the temporary-table flag.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Terms
{
	public static class PgOneOfTermFactory<T>
	{
		#region Constants

		/// <summary>
		/// Only Int32, Int64, String and Double have entries. Every call makes a new alias, so two
		/// terms built from the same entry get different table names. The list reaches the term
		/// through an as-cast to the entry's element type, so a list of any other element type
		/// arrives as null.
		/// </summary>
		internal static readonly Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>> CreateItems = new Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>>
		{
			{
				TypeCode.Int32, 
				(fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<int>(fieldName, ParameterTypeId.Int, 0, values as IList<int>) {  TableName = UniqueNaming.GenerateGlobalUniqueAlias("termInt"), UseTemporaryTable = useTemporaryTable }
			},
			{
				TypeCode.Int64,
				(fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<long>(fieldName, ParameterTypeId.BigInt, 0, values as IList<long>) {  TableName = UniqueNaming.GenerateGlobalUniqueAlias("termLong"), UseTemporaryTable = useTemporaryTable }
			},	
				
			{
				TypeCode.String,
				(fieldName, useTemporaryTable, values) =>
					new PgOneOfGenericTerm<string>(fieldName, ParameterTypeId.VarChar, 0, values as IList<string>) {  TableName = UniqueNaming.GenerateGlobalUniqueAlias("termString"), UseTemporaryTable = useTemporaryTable }
			},	
				
			{
				TypeCode.Double,
				(fieldName, useTemporaryTable, values) =>
					new PgOneOfGenericTerm<double>(fieldName, ParameterTypeId.Double, 0, values as IList<double>) {  TableName = UniqueNaming.GenerateGlobalUniqueAlias("termDouble"), UseTemporaryTable = useTemporaryTable }
			}			
		};
        #endregion
	}
}
