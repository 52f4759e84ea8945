/*
 * Produces the column-definition fragment of CREATE TABLE and ALTER TABLE statements for Oracle,
 * PostgreSQL and SQL Server. Each engine's builder joins the column name, that engine's GetDbType
 * result and the NULL clause, then adds an optional default, identity, sequence or computed
 * clause. In the create paths a plain default value is added only when the column is NOT NULL and
 * the value is non-empty. Sequence-backed columns take their default from the engine's
 * GetDefaultSequenceValue. SqlFieldDefinition.GetText rejects nullable or non-integer identity
 * columns before any text is built.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    internal static class OracleFieldDefinition
    {
        public const string NextVal = ".NEXTVAL";

        /// <summary>
        /// Builds "name type [DEFAULT value] [NOT NULL]". For example, field ID, not nullable,
        /// default 0 gives "ID &lt;type&gt; DEFAULT 0 NOT NULL". A nullable column gets neither
        /// DEFAULT nor any NULL keyword.
        /// </summary>
        internal static string GetText( string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue, int scale = -1 )
        {
            var dbTypeName = OracleExtensions.GetDbType( type, size, scale );

            var fieldText = fieldName + " " + dbTypeName;
            // DEFAULT has to come before the NOT NULL constraint in an Oracle column definition,
            // so the two checks run in this order.
            if ( !nullable && !string.IsNullOrEmpty( defaultValue ) )
            {
                fieldText += " DEFAULT " + defaultValue;
            }

            if ( !nullable )
            {
                fieldText += " NOT NULL";
            }

            return fieldText;
        }

        [DatabasePlatform( DatabaseEngine.Oracle12с_Plus )]
        internal static string GetIdentityFieldText( string fieldName,
            ParameterTypeId type,
            int size,
            bool nullable,
            string sequenceName )
        {
            // A null or empty sequence name throws. Even with a valid name, the sequence default
            // appears only for a non-nullable column, because GetText drops defaults on nullable
            // ones.
            if ( string.IsNullOrEmpty( sequenceName ) )
            {
                throw new ArgumentNullException( "sequenceName" );
            }

            var defaultValue = GetDefaultSequenceValue( sequenceName );
            return GetText( fieldName, type, size, nullable, defaultValue );
        }

        [DatabasePlatform( DatabaseEngine.Oracle12с_Plus )]
        internal static string GetDefaultSequenceValue( string sequenceName )
        {
            // For example, MY_SEQ becomes MY_SEQ.NEXTVAL, a value Oracle accepts in a column
            // DEFAULT.
            return sequenceName + NextVal;
        }
    }

    internal static class PostgreSqlFieldDefinition
    {
        internal static string GetText( Version platformVersion, string schema, string tableName,
            string fieldName, ParameterTypeId type, int size, bool nullable, bool createDefault, string defaultValue, 
            string defaultConstraint = null, bool identity = false, bool variable = false, 
            string sequenceName = "", int scale = -1, string expression = null )
        {
            // The type name is worked out for both branches but is used only by the non-identity
            // one.
            var dbTypeName = PostgreSqlExtensions.GetDbType( type, size, scale );

            var fieldText = fieldName + " ";

            // Identity columns ignore size, scale, the default value, the constraint name and the
            // expression.
            if ( identity )
            {
                fieldText += GetIdentityFieldText( type, nullable, sequenceName );
            }
            else
            {
                fieldText += GetFieldText( platformVersion, schema, tableName, fieldName,
                    dbTypeName, nullable, createDefault, defaultValue, defaultConstraint, variable, expression );
            }

            return fieldText;
        }

        private static string GetIdentityFieldText( ParameterTypeId type, bool nullable, string sequenceName = "" )
        {
            var identityText = string.Empty;
            // Any type other than BigInt maps to SERIAL, or to INT when a sequence is given.
            var identityName = type == ParameterTypeId.BigInt ? "BIGSERIAL" : "SERIAL";
            // With a named sequence, the column uses a plain integer type whose default draws from
            // that sequence instead of SERIAL's own sequence. For example, BigInt, not null, s1
            // gives "BIGINT NOT NULL DEFAULT nextval('s1')".
            if ( !string.IsNullOrEmpty( sequenceName ) )
            {
                identityName = type == ParameterTypeId.BigInt ? "BIGINT" : "INT";
            }
            identityText += identityName + ( nullable ? " NULL" : " NOT NULL" );
            if ( !string.IsNullOrEmpty( sequenceName ) )
            {
                identityText += " DEFAULT " + GetDefaultSequenceValue( sequenceName );
            }
            return identityText;
        }

        private static string GetFieldText( Version platformVersion, string schema, string tableName, string fieldName,
            string dbTypeName, bool nullable, bool createDefault, string defaultValue, string defaultConstraint = null, bool variable = false, string expression = null)
        {
            var hasExpression = !string.IsNullOrEmpty( expression );
            // The order of the parts is type, NULL clause, generated clause, constraint name, then
            // default.
            var fieldText = dbTypeName + ( nullable ? " NULL" : " NOT NULL" );

            if ( hasExpression )
            {
                // A generated column gets no default, because its value comes from the
                // expression.
                fieldText += $" GENERATED ALWAYS AS ({expression}) STORED";
            }

            // Defaults are added only for NOT NULL columns that are not generated, and only when
            // the caller asks for one and supplies a value.
            if ( createDefault && !nullable && !string.IsNullOrEmpty( defaultValue ) && !hasExpression )
            {
	            // Variable columns take the bare default without a named constraint.
	            if ( !variable )
	            {
                    if ( !string.IsNullOrEmpty( defaultConstraint ) )
                    {
	                    fieldText += " CONSTRAINT " + defaultConstraint;
                    }
	                else
	                {
                        // When no constraint name is given, one is derived from the schema, table,
                        // field and platform version.
                        fieldText += " CONSTRAINT " + PostgreSqlExtensions.GetDefaultConstraintName( schema, tableName, fieldName, platformVersion );
                    }                    
                }

                // The default value is wrapped in parentheses so that expression defaults parse as
                // well as literals.
                fieldText += " DEFAULT (" + defaultValue + ")";
            }

            return fieldText;
        }

        internal static string GetDefaultSequenceValue( string sequenceName )
        {
            // For example, s1 becomes nextval('s1').
            return "nextval('" + sequenceName + "')";
        }
    }

    internal static class SqlFieldDefinition
    {
        internal static string GetText( Version platformVersion, string schema, string tableName,
            string fieldName, ParameterTypeId type, int size, bool nullable, bool createDefault, string defaultValue, string defaultConstraint = null,
            bool identity = false, bool isVariable = false, string sequenceName = "", long minValue = 1, long increment = 1, int scale = -1, string expression = null )
        {
            var hasExpression = !string.IsNullOrEmpty( expression );

            // Checked before any text is built, so an invalid identity column throws
            // ArgumentOutOfRangeException, named after the type, instead of producing SQL.
            if ( identity )
            {
                if ( nullable )
                {
                    throw new ArgumentOutOfRangeException( type.ToString(), "IDENTITY can only be used with not null columns" );
                }

                if ( !type.OneOf( ParameterTypeId.BigInt, ParameterTypeId.Int ) )
                {
                    throw new ArgumentOutOfRangeException( type.ToString(), "IDENTITY can only be used with integer types" );
                }
            }

            var dbTypeName = hasExpression ? string.Empty : MsSqlExtensions.GetDbType( type, size, scale ); // Для вычисляемых полей описание типа необязательно, оно вытекает из формулы

            // A computed column keeps an empty type. For example, Total with expression Price*Qty
            // passes every later branch except the last and ends as "Total  AS Price*Qty".
            string fieldText = fieldName + " " + dbTypeName;
            
            // Variable and computed columns get no NULL or NOT NULL clause.
            if( !isVariable && !hasExpression )
            {
                fieldText += nullable ? " NULL" : " NOT NULL";
            }
            
            if ( identity )
            {
                if ( string.IsNullOrEmpty( sequenceName ) )
                {
                    // For example, minValue 100 and increment 10 give " IDENTITY(100, 10) ". The
                    // trailing space lets further text follow.
                    fieldText += string.Format( " IDENTITY({0}, {1}) ", minValue, increment );
                }
                else
                {
                    // With a sequence, the column is a plain integer filled by DEFAULT (NEXT VALUE
                    // FOR seq) rather than by IDENTITY.
                    fieldText += " DEFAULT (" + GetDefaultSequenceValue( sequenceName ) + ") ";
                }
            }
            else
            {
                if ( createDefault && !nullable && !string.IsNullOrEmpty( defaultValue ) )
                {
                    // Only regular columns get a named default constraint. A variable column gets
                    // a bare DEFAULT, and a computed column gets none.
                    if ( !isVariable && !hasExpression )
                    {
                        if ( !string.IsNullOrEmpty( defaultConstraint ) )
                        {
                            fieldText += " CONSTRAINT " + defaultConstraint;
                        }
                        else
                        {
                            fieldText += " CONSTRAINT " + MsSqlExtensions.GetDefaultConstraintName( schema, tableName, fieldName, platformVersion );
                        }
                    }

                    if( !hasExpression )
                    {
	                    fieldText += " DEFAULT " + defaultValue;
                    }
                }
            }

            if ( hasExpression )
            {
                // The computed expression is appended last, after any default or identity text.
                fieldText += " AS " + expression;
            }
            
            return fieldText;
        }

        /// <summary>
        /// Column text for ALTER TABLE ... ADD / ALTER COLUMN on SQL Server: name, type and NULL
        /// clause; an added NOT NULL column also gets its default (named when a constraint name
        /// is given) and an identity column IDENTITY(1, 1). ALTER COLUMN takes no default.
        /// </summary>
        internal static string GetSqlFieldText( string fieldName, ParameterTypeId type, int size, bool nullable, bool add,
            string defaultValue, string defaultConstraint, bool identity )
        {
            // The type is built from size alone, with no scale, and there is no identity type
            // check here, unlike GetText.
            var fieldText = fieldName + " " + MsSqlExtensions.GetDbType( type, size ) + ( nullable ? " NULL" : " NOT NULL" );

            // Identity takes precedence, so an identity column never receives the default value.
            if ( identity )
            {
                fieldText += " IDENTITY(1, 1)";
            }
            else if ( add && !nullable && !string.IsNullOrEmpty( defaultValue ) )
            {
                // Without a constraint name the DEFAULT is unnamed, and SQL Server generates a
                // name for it.
                if ( !string.IsNullOrEmpty( defaultConstraint ) )
                {
                    fieldText += " CONSTRAINT " + defaultConstraint;
                }

                fieldText += " DEFAULT " + defaultValue;
            }

            return fieldText;
        }

        /// <summary>
        /// Column text for PostgreSQL. Adding: name, type (SERIAL/BIGSERIAL for identity), NULL
        /// clause and, for a NOT NULL column, its default. Altering (the text follows
        /// "ALTER COLUMN "): the new type, then SET or DROP NOT NULL and the default as further
        /// ALTER COLUMN actions of the same statement.
        /// </summary>
        internal static string GetPostgreSqlFieldText( string fieldName, ParameterTypeId type, int size, bool nullable, bool add,
            string defaultValue, string defaultConstraint, bool identity )
        {
            if ( add )
            {
                if ( identity )
                {
                    // An identity column being added ignores size, default and constraint name.
                    return fieldName + " " + ( type == ParameterTypeId.BigInt ? "BIGSERIAL" : "SERIAL" ) + ( nullable ? " NULL" : " NOT NULL" );
                }

                var fieldText = fieldName + " " + PostgreSqlExtensions.GetDbType( type, size ) + ( nullable ? " NULL" : " NOT NULL" );
                if ( !nullable && !string.IsNullOrEmpty( defaultValue ) )
                {
                    if ( !string.IsNullOrEmpty( defaultConstraint ) )
                    {
                        fieldText += " CONSTRAINT " + defaultConstraint;
                    }

                    fieldText += " DEFAULT (" + defaultValue + ")";
                }

                return fieldText;
            }

            var dbType = PostgreSqlExtensions.GetDbType( type, size );
            // USING casts the existing values to the new type, which PostgreSQL needs when no
            // implicit conversion exists. For example, Qty gives "Qty TYPE <type> USING
            // Qty::<type>, ALTER COLUMN Qty SET NOT NULL".
            var alterText = fieldName + " TYPE " + dbType + " USING " + fieldName + "::" + dbType;
            alterText += ", ALTER COLUMN " + fieldName + ( nullable ? " DROP NOT NULL" : " SET NOT NULL" );
            // In the alter path the constraint name and identity flag are ignored. An empty
            // default leaves the current default in place, because no DROP DEFAULT is emitted.
            if ( !string.IsNullOrEmpty( defaultValue ) )
            {
                alterText += ", ALTER COLUMN " + fieldName + " SET DEFAULT (" + defaultValue + ")";
            }

            return alterText;
        }

        internal static string GetDefaultSequenceValue( string sequenceName )
        {
            // For example, s1 becomes NEXT VALUE FOR s1, which GetText wraps in DEFAULT ( ).
            return "NEXT VALUE FOR " + sequenceName;
        }
    }
}
