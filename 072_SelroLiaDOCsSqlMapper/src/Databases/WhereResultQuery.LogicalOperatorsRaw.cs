/*
 * Extension methods that append comparison terms built from raw text to a query's Where block,
 * plus one method that sets the block's logical operator. Each term is a RawOperatorTerm holding a
 * left string, an Oper and a right string, and the methods differ only in how they produce those
 * two strings. WithRawValueFieldTerm resolves a column name on the left and passes the value text
 * through unchanged. WithRawTerm passes both sides unchanged, and WithFieldsTerm resolves both
 * sides as column names, with or without an alias. None of these methods adds a TableDMLQuery's
 * own Alias automatically.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases {
    public static class WhereResultQueryRawFluentApi {

        /// <summary>
        /// The field is mapped with Naming.GetName, but escapedValue is copied into the term as
        /// given. Nothing here quotes or escapes it, so the caller supplies it in its final form.
        /// The [NotNull] attributes only inform nullable analysis and perform no check at run time.
        /// </summary>
        public static TTermBlock WithRawValueFieldTerm<TTermBlock>([NotNull] this TTermBlock query, [NotNull] string field, Oper oper, [NotNull] string escapedValue ) where TTermBlock : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName( field ), oper, escapedValue ) );
            return query;
        }

        public static TTermBlock WithRawValueFieldTerm<TTermBlock, TEnum>([NotNull] this TTermBlock query, TEnum field, Oper oper, [NotNull] string escapedValue ) where TTermBlock : WhereResultQuery where TEnum : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName<TEnum>(field), oper, escapedValue ) );
            return query;
        }

        /// <summary>
        /// Alias and field are combined by GetNameWithAlias, while the value side stays raw text.
        /// </summary>
        public static TQuery WithRawValueFieldTerm<TQuery>([NotNull] this TQuery query, [NotNull]string alias, [NotNull]string field, Oper oper, [NotNull] string escapedValue ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias( alias, field ), oper, escapedValue ) );
            return query;
        }

        public static TQuery WithRawValueFieldTerm<TQuery, TEnum>([NotNull] this TQuery query, [NotNull] string alias, TEnum field, Oper oper, [NotNull] string escapedValue ) where TQuery : WhereResultQuery where TEnum : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias<TEnum>(alias, field), oper, escapedValue ) );
            return query;
        }

        /// <summary>
        /// Neither side passes through Naming, so both strings reach the term exactly as written,
        /// with no name mapping.
        /// </summary>
        public static TQuery WithRawTerm<TQuery>([NotNull] this TQuery query, [NotNull] string escapedValue1, Oper oper, [NotNull] string escapedValue2 ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, escapedValue1, oper, escapedValue2 ) );
            return query;
        }

        /// <summary>
        /// Both sides are column names mapped by GetName, so the term compares one column with
        /// another instead of with a value.
        /// </summary>
        public static TQuery WithFieldsTerm<TQuery>([NotNull] this TQuery query, [NotNull]string field1, Oper oper, [NotNull]string field2 ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName(field1), oper, query.Database.Naming.GetName(field2) ) );
            return query;
        }

        public static TQuery WithFieldsTerm<TQuery, TEnum1, TEnum2>([NotNull] this TQuery query, TEnum1 field1, Oper oper, TEnum2 field2 ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName<TEnum1>( field1 ), oper, query.Database.Naming.GetName<TEnum2>( field2 ) ) );
            return query;
        }

        /// <summary>
        /// Each side gets its own alias, so columns of two different tables can be compared, for
        /// example alias1 with field1 against alias2 with field2.
        /// </summary>
        public static TQuery WithFieldsTerm<TQuery>([NotNull] this TQuery query, [NotNull]string alias1, string field1, Oper oper, [NotNull] string alias2, [NotNull] string field2 ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias(alias1, field1), oper, query.Database.Naming.GetNameWithAlias( alias2, field2 ) ) );
            return query;
        }

        public static TQuery WithFieldsTerm<TQuery, TEnum1, TEnum2>([NotNull] this TQuery query, string alias1, TEnum1 field1, Oper oper, [NotNull] string alias2, TEnum2 field2 ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias<TEnum1>( alias1, field1 ), oper, query.Database.Naming.GetNameWithAlias<TEnum2>(alias2, field2) ) );
            return query;
        }            

        /// <summary>
        /// In this mixed form only the left column is aliased, and the right column goes through
        /// GetName alone.
        /// </summary>
        public static TQuery WithFieldsTerm<TQuery>([NotNull] this TQuery query, [NotNull] string alias1, [NotNull] string field1, Oper oper, [NotNull] string field2 ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias( alias1, field1 ), oper, query.Database.Naming.GetName(field2) ) );
            return query;
        }

        public static TQuery WithFieldsTerm<TQuery, TEnum1, TEnum2>([NotNull] this TQuery query, [NotNull] string alias1, TEnum1 field1, Oper oper, TEnum2 field2 ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetNameWithAlias<TEnum1>( alias1, field1 ), oper, query.Database.Naming.GetName<TEnum2>(field2) ) );
            return query;
        }

        /// <summary>
        /// This mirrors the mixed form: the alias applies only to the right column.
        /// </summary>
        public static TQuery WithFieldsTerm<TQuery>([NotNull] this TQuery query, [NotNull] string field1, Oper oper, [NotNull] string alias2, [NotNull] string field2 ) where TQuery : WhereResultQuery {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName( field1 ), oper, query.Database.Naming.GetNameWithAlias( alias2, field2 ) ) );
            return query;
        }

        public static TQuery WithFieldsTerm<TQuery, TEnum1, TEnum2>([NotNull] this TQuery query, TEnum1 field1, Oper oper, [NotNull] string alias2, TEnum2 field2 ) where TQuery : WhereResultQuery where TEnum1 : Enum where TEnum2 : Enum {
            query.Where.AddTerm( new RawOperatorTerm( query, query.Database.Naming.GetName<TEnum1>( field1 ), oper, query.Database.Naming.GetNameWithAlias<TEnum2>( alias2, field2 ) ) );
            return query;
        }
        
        /// <summary>
        /// This overwrites the Where block's single LogicalOperator property, so a later With call
        /// replaces an earlier one. No term is added.
        /// </summary>
        public static TQuery With<TQuery>( this TQuery query, LogicalOperator logicalOperator ) where TQuery : WhereResultQuery {
            query.Where.LogicalOperator = logicalOperator;
            return query;
        }
    }
}
