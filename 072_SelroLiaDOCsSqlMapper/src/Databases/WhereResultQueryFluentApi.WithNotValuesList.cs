/*
 * Builds negated in-list filters as chainable extension methods on any WhereResultQuery. Each
 * overload resolves a column name through the query's database naming, wraps it with the value
 * list in a typed in-term whose Not flag is set, and appends that term to the query's Where. Name
 * resolution takes one of two paths: single-name overloads apply the query's own alias when it is
 * an aliased TableDMLQuery, while two-name overloads pass the caller's alias and field to the
 * naming in one call. The query object is changed in place and returned as its own generic type,
 * so further builder calls keep the concrete query type.
 */
using System;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static partial class WhereResultQueryFluentApi
    {
		/// <summary>
		/// Adds a negated bool in-list term on a field named by string; the field goes through
		/// naming first and then gets the query's own alias, if any.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<bool> values
        )
            where TQuery : WhereResultQuery
        {
            // Naming runs before aliasing, so only the field part is converted and
            // GetRawNameWithAlias receives the converted name; swapping the steps would feed an
            // alias-qualified string into GetName.
            fieldName = query.Database.Naming.GetName( fieldName );

            // The alias is added only when both hold: the query is a TableDMLQuery and its Alias
            // is non-null. Any other WhereResultQuery, or an unaliased table query, keeps the bare
            // converted name.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            // The object initializer sets Not after the constructor runs, so every term from this
            // method is the negated form; nothing else in the term is changed here.
            var term = new InTermBool( query, fieldName, values )
            {
                Not = true,
            };

            // AddTerm mutates the query's existing Where, so calling this twice with the same
            // field adds two separate terms rather than merging the value lists.
            query.Where.AddTerm( term );
            // Returning the same instance typed as TQuery lets the caller keep chaining methods of
            // the concrete query class.
            return query;
        }

        /// <summary>
        /// Enum-named counterpart of the string bool overload: the enum value itself goes to
        /// Naming.GetName, then the same query-alias rule applies.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<bool> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            // Same alias rule as the string form: for example, a TableDMLQuery whose Alias is set
            // gets the converted name qualified by that alias, while a plain WhereResultQuery does
            // not.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermBool( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Explicit-alias bool overload: the caller's alias and field go to the naming together,
        /// and the query's own Alias is never read, so the given alias applies even on an aliased
        /// TableDMLQuery.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<bool> values
        )
            where TQuery : WhereResultQuery
        {
            // GetNameWithAlias is an instance call on the database naming, unlike the raw static
            // Naming.GetRawNameWithAlias used by the single-name overloads.
            var term = new InTermBool( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Enum form of the explicit-alias bool overload; two separate type parameters let the
        /// alias and the field come from different enum types.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<bool> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermBool( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Byte list version of the string-named overload; apart from building an InTermByte, the
        /// steps match the bool version exactly.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<byte> values
        )
            where TQuery : WhereResultQuery
        {
            // Converted name first, alias second, as in every single-name overload here; the
            // converted string replaces the caller's argument.
            fieldName = query.Database.Naming.GetName( fieldName );

            // Only an aliased TableDMLQuery reaches the qualifying call; other queries skip it and
            // keep the converted field name.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            // The byte list is handed to the term as given; this method makes no check for a null
            // or empty list and adds no values of its own.
            var term = new InTermByte( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Byte list keyed by an enum field: the enum value is named, then qualified with the query
        /// alias when the query is an aliased TableDMLQuery.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<byte> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermByte( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Byte list with a caller-supplied string alias; the query's Alias property plays no part
        /// in the resulting column name.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<byte> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermByte( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Byte list with enum-typed alias and field, both converted by the database naming in a
        /// single GetNameWithAlias call.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<byte> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermByte( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            // Adds to Where and returns the same query, so later filters build on this one.
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Short (Int16) list with a string field name; the InTermShort receives the same converted
        /// and possibly aliased name as the other types.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<short> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // Qualifying uses the alias held by the query itself, so table queries created with an
            // alias get qualified names without the caller repeating it.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermShort( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Short list with an enum field name; TEnum is constrained to Enum, so only enum values
        /// can be passed as the name here.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<short> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermShort( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Short list with an explicit string alias and field, bypassing the query's own alias
        /// check entirely.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<short> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermShort( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Short list with enum alias and enum field, named together by the database naming.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<short> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermShort( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Int list keyed by a string field; like all single-name forms it reassigns the parameter
        /// so the later alias step sees the converted name.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<int> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // For an aliased TableDMLQuery, the converted name is qualified with that alias;
            // otherwise this step leaves the name untouched.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            // InTermInt receives the query itself as well as the name and values.
            var term = new InTermInt( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Int list keyed by an enum field; same naming-then-alias path as the string form.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<int> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermInt( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Int list with an explicit string alias; the two names are resolved in one naming call
        /// instead of the query's alias lookup.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<int> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermInt( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Int list with enum alias and field; useful when both table and column names are modeled
        /// as enums.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<int> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermInt( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Long (Int64) list with a string field name, otherwise identical in flow to the int
        /// overload.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<long> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // Any query type other than TableDMLQuery skips alias qualification, even if it could
            // carry an alias some other way.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermLong( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Long list keyed by an enum field; GetName receives the enum value directly.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<long> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermLong( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Long list with a caller-supplied string alias; the caller is responsible for the alias
        /// matching one used in the query.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<long> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermLong( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Long list with enum alias and field, named in one call and wrapped in a negated
        /// InTermLong.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<long> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermLong( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Float list with a string field name; the values go to InTermFloat as supplied.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<float> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // Qualification uses the query's Alias only when it is non-null.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermFloat( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Float list keyed by an enum field; the converted name is then alias-qualified under the
        /// same rule as the string form.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<float> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermFloat( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Float list with an explicit string alias; the query's own Alias is not consulted.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<float> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermFloat( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Float list with enum-typed alias and field resolved together by the database naming.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<float> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermFloat( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Double list with a string field; flow matches the other single-name overloads, building
        /// an InTermDouble.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<double> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // An unaliased TableDMLQuery, with a null Alias, is treated like any other query and
            // keeps the bare converted name.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermDouble( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Double list keyed by an enum field, then alias-qualified from the query when applicable.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<double> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermDouble( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Double list with explicit string alias and field names passed together to the naming.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<double> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermDouble( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Double list with enum alias and enum field; the term is added to Where before the query
        /// is returned.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<double> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermDouble( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// Decimal list with a string field name, wrapped in an InTermDecimal with Not set.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<decimal> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // Same guard as elsewhere: qualification happens only for a TableDMLQuery that carries
            // a non-null Alias.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermDecimal( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Decimal list keyed by an enum field; naming, then optional query alias, then a negated
        /// term.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<decimal> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermDecimal( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Decimal list with an explicit string alias; the caller's alias replaces any alias the
        /// query holds.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<decimal> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermDecimal( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// Decimal list with enum-typed alias and field converted in one naming call.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<decimal> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermDecimal( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// String list with a string field name; the string values go to InTermString as given.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<string> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // The field is qualified with the query's alias only when the query is an aliased
            // TableDMLQuery.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermString( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// String list keyed by an enum field; the enum is converted by GetName before any alias is
        /// applied.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<string> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermString( query, name, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// String list with an explicit string alias; the query's Alias is ignored in favour of the
        /// given one.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string tableAlias,
            string fieldName,
            IReadOnlyList<string> values
        )
            where TQuery : WhereResultQuery
        {
            var term = new InTermString( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
            {
                Not = true,
            };
            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// String list with enum alias and enum field, both handed to GetNameWithAlias together.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
            this TQuery query,
            TEnum1 tableAlias,
            TEnum2 fieldName,
            IReadOnlyList<string> values
        )
            where TQuery : WhereResultQuery
            where TEnum1 : Enum
            where TEnum2 : Enum
        {
            var term =
                new InTermString( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values )
                {
                    Not = true,
                };
            query.Where.AddTerm( term );
            return query;
        }
        /// <summary>
        /// DateTime list with a string field name; it follows the same naming-then-query-alias path
        /// and builds a negated InTermDateTime.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery>(
            this TQuery query,
            string fieldName,
            IReadOnlyList<DateTime> values
        )
            where TQuery : WhereResultQuery
        {
            fieldName = query.Database.Naming.GetName( fieldName );

            // Qualification again depends on the query being a TableDMLQuery with a non-null
            // Alias.
            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );

            var term = new InTermDateTime( query, fieldName, values )
            {
                Not = true,
            };

            query.Where.AddTerm( term );
            return query;
        }

        /// <summary>
        /// DateTime list keyed by an enum field; the converted name is qualified from the query's
        /// alias when present, then added as a negated term.
        /// </summary>
        public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
            this TQuery query,
            TEnum fieldName,
            IReadOnlyList<DateTime> values
        )
            where TQuery : WhereResultQuery
            where TEnum : Enum
        {
            string name = query.Database.Naming.GetName( fieldName );

            if (query is TableDMLQuery tableQuery && tableQuery.Alias != null)
                name = Naming.GetRawNameWithAlias( tableQuery.Alias, name );

            var term = new InTermDateTime( query, name, values )
            {
                Not = true,
            };

            // The term joins the query's existing Where, and the same query instance is returned
            // for further chaining.
            query.Where.AddTerm( term );
            return query;
        }
    }
}
