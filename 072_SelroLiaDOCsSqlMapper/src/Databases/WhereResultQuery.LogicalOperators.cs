/*
 * Extension methods that add a negated set-membership condition to a query's Where block, with one
 * family each for decimal, string, DateTime and Guid values. Each overload turns its field
 * argument into a column name, wraps that name and the values in the matching typed collection
 * term with its Not flag set, appends the term through query.Where.AddTerm, and returns the same
 * query so calls can be chained. Overloads without an explicit alias resolve the name through
 * Naming.GetName, then prefix it with the query's alias when the query is a TableDMLQuery whose
 * Alias is set. Overloads that take an alias use Naming.GetNameWithAlias and skip that check.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases {

    public static partial class WhereResultQueryFluentApi {

        /// <summary>
        /// The generic TQuery lets the method return the caller's own query type, so chaining keeps
        /// the concrete type. An enum field goes through GetName; on a TableDMLQuery whose Alias is
        /// set the result is prefixed by the static GetRawNameWithAlias, otherwise the bare name is
        /// used.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<decimal> values ) where TQuery : WhereResultQuery where TEnum : Enum {
            // Name resolution runs before aliasing, so GetRawNameWithAlias receives the already
            // mapped column name, not the enum value.
            string name = query.Database.Naming.GetName( fieldName );
            // Only a TableDMLQuery with a non-null Alias gets the prefix; any other
            // WhereResultQuery, or a TableDMLQuery whose Alias is null, keeps the plain name.
            if( query is TableDMLQuery q && q.Alias != null ) {
                name = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, name );
            }
            // Not is set in the object initializer, which runs after the constructor, so the term
            // is built first and then flagged as negated.
            ReadOnlyCollectionInTermDecimal collection = new ReadOnlyCollectionInTermDecimal( query, name, values ) { Not = true };

            // The term goes into the given query's own Where block, so this call changes that
            // query; the value returned is the same instance, not a copy.
            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// The alias is passed in and combined by Naming.GetNameWithAlias. The query's own Alias is
        /// not read here, so the caller's alias is used even on a TableDMLQuery that has a
        /// different one.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<decimal> values ) where TQuery : WhereResultQuery { 
            ReadOnlyCollectionInTermDecimal collection = new ReadOnlyCollectionInTermDecimal( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// Alias and field both arrive as enum values and are resolved together by the generic
        /// GetNameWithAlias, again without reading the query's own Alias.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<decimal> values ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            ReadOnlyCollectionInTermDecimal collection = new ReadOnlyCollectionInTermDecimal( query, query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// The string field name is run through Naming.GetName and written back into the parameter,
        /// so the caller's raw string is not used after this point.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<string> values ) where TQuery : WhereResultQuery {
            fieldName = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                fieldName = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, fieldName );
            }
            ReadOnlyCollectionInTermString collection = new ReadOnlyCollectionInTermString( query, fieldName, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<string> values ) where TQuery : WhereResultQuery where TEnum : Enum {
            string name = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                name = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, name );
            }
            ReadOnlyCollectionInTermString collection = new ReadOnlyCollectionInTermString( query, name, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// String values with an explicit string alias: the name comes only from GetNameWithAlias,
        /// with no automatic prefix.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<string> values ) where TQuery : WhereResultQuery { 
            ReadOnlyCollectionInTermString collection = new ReadOnlyCollectionInTermString( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<string> values ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            ReadOnlyCollectionInTermString collection = new ReadOnlyCollectionInTermString( query, query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// Same steps as the string-valued overload, except that the DateTime values are held in a
        /// ReadOnlyCollectionInTermDateTime.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<DateTime> values ) where TQuery : WhereResultQuery {
            fieldName = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                fieldName = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, fieldName );
            }
            ReadOnlyCollectionInTermDateTime collection = new ReadOnlyCollectionInTermDateTime( query, fieldName, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<DateTime> values ) where TQuery : WhereResultQuery where TEnum : Enum {
            string name = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                name = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, name );
            }
            ReadOnlyCollectionInTermDateTime collection = new ReadOnlyCollectionInTermDateTime( query, name, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// DateTime values with an explicit alias: the caller's alias replaces the automatic
        /// TableDMLQuery check.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<DateTime> values ) where TQuery : WhereResultQuery { 
            ReadOnlyCollectionInTermDateTime collection = new ReadOnlyCollectionInTermDateTime( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<DateTime> values ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            ReadOnlyCollectionInTermDateTime collection = new ReadOnlyCollectionInTermDateTime( query, query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// Guid family: it follows the same path as the other value types, and only the term class
        /// changes, to ReadOnlyCollectionInTermGuid.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<Guid> values ) where TQuery : WhereResultQuery {
            fieldName = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                fieldName = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, fieldName );
            }
            ReadOnlyCollectionInTermGuid collection = new ReadOnlyCollectionInTermGuid( query, fieldName, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<Guid> values ) where TQuery : WhereResultQuery where TEnum : Enum {
            string name = query.Database.Naming.GetName( fieldName );
            if( query is TableDMLQuery q && q.Alias != null ) {
                name = SelroLia.DOCs.SqlMapper.Namings.Naming.GetRawNameWithAlias( q.Alias, name );
            }
            ReadOnlyCollectionInTermGuid collection = new ReadOnlyCollectionInTermGuid( query, name, values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<Guid> values ) where TQuery : WhereResultQuery { 
            ReadOnlyCollectionInTermGuid collection = new ReadOnlyCollectionInTermGuid( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }

        /// <summary>
        /// Alias and field are both enums, no automatic alias check is made, the negated term is
        /// appended and the query is returned.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<Guid> values ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            ReadOnlyCollectionInTermGuid collection = new ReadOnlyCollectionInTermGuid( query, query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ), values ) { Not = true };

            query.Where.AddTerm( collection );
            return query;
        }
    }
}
