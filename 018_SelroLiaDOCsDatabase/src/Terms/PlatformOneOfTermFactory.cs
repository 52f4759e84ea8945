/*
 * Creates value-set terms for SQL Server and PostgreSQL and holds the size limits used to decide
 * how a value list is rendered. Create sets the temporary-table flag from the count of values and
 * picks the factory table for the platform. It then finds the entry for T's type code, or takes
 * the Guid case. Finally it sets escaping, ties the term to its query through Select and registers
 * the values hash with the table name in the root query context. CanCreate answers the same type
 * question without building anything.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Terms
{
    public static class PlatformOneOfTermFactory
    {
        /// <summary>
        /// IN list limits per platform, returned by GetInTermBlockLimit; other platforms get
        /// int.MaxValue.
        /// </summary>
        public static readonly int LimitsMsSqlServer = 1000;

        public static readonly int LimitsPostgreSql = 1000;

        /// <summary>
        /// A value count above these limits switches a term to UseTemporaryTable.
        /// </summary>
        public static readonly int LimitsTableVariable = 500;

        public static readonly int LimitsPostgreSqlTableVariable = 500;

        public static readonly int LimitsDefault = int.MaxValue;

        public static OneOfTerm Create<T>(
            Query query, DatabaseServerType platform, string fieldName, IList<T> values, bool escapeValues = true)
        {
            // Example: 501 values exceed the limit of 500 and set the flag, and 500 values do not.
            // An unsupported platform still reads the limit of 500 here before the switch throws.
            var useTemporaryTable = values.Count > GetInTermBlockTableVariableLimit(platform);

            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                {
                    var term = Create(query, platform, SqlOneOfTermFactory<T>.CreateItems, fieldName,
                        useTemporaryTable, values) as PlatformOneOfTerm<T>
                               ?? throw new InvalidOperationException(nameof(Create));

                    // With escaping off, BuildInitializeText writes the values as given.
                    term.NeedEscapeValues = escapeValues;

                    SetContextData(query, term);

                    return term;
                }
                case DatabaseServerType.PostgreSql:
                {
                    var term = Create(query, platform, PgOneOfTermFactory<T>.CreateItems, fieldName,
                        useTemporaryTable, values) as PlatformOneOfTerm<T>
                               ?? throw new InvalidOperationException(nameof(Create));

                    term.NeedEscapeValues = escapeValues;

                    SetContextData(query, term);

                    return term;
                }
                default:
                    throw new PlatformNotSupportedException(platform.EnumToString());
            }
        }

        /// <summary>
        /// WithContext runs before Context is read. The hash → table name pair is stored in the top
        /// owner's context, or in this context when there is no owner, which is where
        /// TryGetReadyTempTableName looks it up.
        /// </summary>
        private static void SetContextData<T>(Query query, PlatformOneOfTerm<T> platformOneOfTerm)
        {
            query.WithContext();

            var context = query.Context;

            ( context.TopOwner?.Context ?? context )
             .AddInitializationItem(platformOneOfTerm.ValuesHash, platformOneOfTerm.TableName);
        }

        private static OneOfTerm Create<T>(
            Query query, DatabaseServerType platform, Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>> createItems,
            string fieldName, bool useTemporaryTable, IList<T> values)
        {
            OneOfTerm result = null;
            var type = typeof(T);
            // Type.GetTypeCode returns Object for Guid, so Guid has no dictionary entry and gets
            // its own branch below.
            var typeCode = Type.GetTypeCode(type);
            if (createItems.TryGetValue(typeCode, out var createFn))
            {
                result = createFn.Invoke(fieldName, useTemporaryTable, values);
            }
            else if (type == typeof(Guid))
            {

                switch (platform)
                {
                    case DatabaseServerType.SqlServer:
                        result = new SqlOneOfGenericTerm<Guid>(fieldName, ParameterTypeId.UniqueIdentifier, 0,
                            values as IList<Guid>)
                        {
                            TableName = UniqueNaming.GenerateGlobalUniqueAlias("termGuid"),
                            UseTemporaryTable = useTemporaryTable
                        };
                        break;
                    case DatabaseServerType.PostgreSql:
                        result = new PgOneOfGenericTerm<Guid>(fieldName, ParameterTypeId.UniqueIdentifier, 0,
                            values as IList<Guid>)
                        {
                            TableName = UniqueNaming.GenerateGlobalUniqueAlias("termGuid"),
                            UseTemporaryTable = useTemporaryTable
                        };
                        break;
                    default:
                        throw new PlatformNotSupportedException(platform.EnumToString());
                }
            }

            if (result != null)
            {
                // The query is kept as Select; the join form of InternalBuildText uses it to
                // qualify the table column.
                result.Select = query;
                return result;
            }

            // With no entry for T and T not Guid, the type name becomes the exception message.
            throw new InvalidOperationException(type.FullName);
        }

        public static bool CanCreate<T>(DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    return CanCreate(SqlOneOfTermFactory<T>.CreateItems);
                case DatabaseServerType.PostgreSql:
                    return CanCreate(PgOneOfTermFactory<T>.CreateItems);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when T's type code has an entry, or when T is Guid.
        /// </summary>
        private static bool CanCreate<T>(Dictionary<TypeCode, Func<string, bool, IList<T>, OneOfTerm>> createItems)
        {
            var type = typeof(T);
            var typeCode = Type.GetTypeCode(type);

            return createItems.ContainsKey(typeCode) || type == typeof(Guid);
        }

        public static int GetInTermBlockLimit(DatabaseServerType platform)
        {
            return platform switch
            {
                DatabaseServerType.SqlServer => LimitsMsSqlServer,
                DatabaseServerType.PostgreSql => LimitsPostgreSql,
                _ => LimitsDefault
            };
        }

        /// <summary>
        /// Unknown platforms fall back to the table-variable limit of 500.
        /// </summary>
        public static int GetInTermBlockTableVariableLimit(DatabaseServerType platform)
        {
            return platform switch
            {
                DatabaseServerType.SqlServer => LimitsTableVariable,
                DatabaseServerType.PostgreSql => LimitsPostgreSqlTableVariable,
                _ => LimitsTableVariable
            };
        }
    }
}
