/*
 * Maps a CLR type code to a builder of a PostgreSQL value-set term for int, long, string or double
 * values, each with its matching parameter type and field size 0. Every created term gets a fresh
 * globally unique table alias with a type-specific prefix, plus the temporary-table flag passed
 * in. PlatformOneOfTermFactory looks up the entry by the type code of T; Guid has no type code of
 * its own and is handled there.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Terms
{
    public static class PgOneOfTermFactory<T>
    {
        /// <summary>
        /// As a static field of a generic class, one dictionary exists per T. Each entry casts the
        /// IList&lt;T&gt; with as to its own element type, and the term then copies the values into
        /// its own HashSet and hashes them.
        /// </summary>
        internal static readonly Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>> CreateItems =
            new Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>>
            {
                {
                    TypeCode.Int32,
                    (fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<int>(
                        fieldName, ParameterTypeId.Int, 0,
                        values as IList<int>)
                    {
                        TableName = UniqueNaming.GenerateGlobalUniqueAlias("termInt"),
                        UseTemporaryTable = useTemporaryTable
                    }
                },
                {
                    TypeCode.Int64,
                    (fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<long>(fieldName,
                        ParameterTypeId.BigInt, 0, values as IList<long>)
                    {
                        TableName = UniqueNaming.GenerateGlobalUniqueAlias("termLong"),
                        UseTemporaryTable = useTemporaryTable
                    }
                },
                {
                    TypeCode.String,
                    (fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<string>(fieldName,
                        ParameterTypeId.NVarChar, 0, values as IList<string>)
                    {
                        TableName = UniqueNaming.GenerateGlobalUniqueAlias("termString"),
                        UseTemporaryTable = useTemporaryTable
                    }
                },
                {
                    TypeCode.Double,
                    (fieldName, useTemporaryTable, values) => new PgOneOfGenericTerm<double>(fieldName,
                        ParameterTypeId.Float, 0, values as IList<double>)
                    {
                        TableName = UniqueNaming.GenerateGlobalUniqueAlias("termDouble"),
                        UseTemporaryTable = useTemporaryTable
                    }
                }
            };
    }
}
