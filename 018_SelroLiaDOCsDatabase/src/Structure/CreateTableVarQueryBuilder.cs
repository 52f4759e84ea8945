/*
 * Collects column definitions and renders a CREATE TABLE statement for SQL Server or PostgreSQL;
 * for any other server the constructor throws. Every AddField overload funnels into the string
 * overload, which formats the column with that server's field-definition helper and stores the
 * text once. GetSqlText or GetPostgreSqlText first checks that at least one column was added, then
 * joins the stored texts, marking the first one as the primary key when EnablePrimaryKey is set.
 * On PostgreSQL the table is temporary and is dropped at commit; Oracle is not supported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    [DatabasePlatform( DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql )]
    public class CreateTableVarQueryBuilder : StructureQuery
    {
        /// <summary>
        /// Column definition texts in insertion order; the first entry becomes the primary key
        /// column when EnablePrimaryKey is set.
        /// </summary>
        private readonly List<string> _fields = new List<string>();

        public CreateTableVarQueryBuilder( string tableName, DatabaseGateway database )
            : base( database )
        {
            // Checked here so that AddField only has to choose between the SQL Server and
            // PostgreSQL formatters.
            if ( !database.DatabaseServer.OneOf( DatabaseServerType.SqlServer, DatabaseServerType.PostgreSql ) )
            {
                throw new PlatformNotSupportedException( database.DatabaseServer.EnumToString() );
            }
            TableName = tableName ?? throw new ArgumentNullException( nameof( tableName ) );            
        }

        public string TableName
        {
            get;
        }

        /// <summary>
        /// When true, the first stored column gets a PRIMARY KEY suffix. The flag is read only when
        /// the SQL text is built, so it may be set before or after the fields are added.
        /// </summary>
        public bool EnablePrimaryKey
        {
            get;
            set;
        }

        public void AddField<TEnum>( TEnum name, ParameterTypeId type, int size, bool nullable, string defaultValue, string defaultConstraint = null )
            where TEnum : Enum
        {
            AddField( name.EnumToString(), type, size, nullable, defaultValue, defaultConstraint );
        }

        public void AddField(ParameterInfo field, bool createDefault = true)
        {
            EscapedValue defaultValue = null;
            // The default is kept only when createDefault is true and the values manager parses
            // one from the parameter; otherwise it stays null and the column gets no DEFAULT
            // clause.
            if (!createDefault || !Database.ValuesManager.TryParseDefaultValue(field, null, out defaultValue))
            {
                defaultValue = null;
            }

            AddField(field.FieldName, field.RealParameterType, field.RealLength, field.Nullable, (string)defaultValue, null);
        }

        internal void AddField(TableModel.FieldInfo field)
        {
            // An empty constraint name becomes null, so the formatter derives its own constraint
            // name instead of using an empty one.
            var defaultConstraint = string.IsNullOrEmpty(field.DefaultConstraint) ? null : Constraint(field.DefaultConstraint);
            AddField(field.Name, field.Type, field.Length, field.Nullable, field.DefaultValue, defaultConstraint);
        }

        public void AddField( string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue, string defaultConstraint = null )
        {
            // createDefault is passed as true in both branches, so a default reaches the text
            // whenever the column is NOT NULL and defaultValue is not empty. Table and field names
            // are reduced or quoted by each server's own naming helpers before formatting.
            var fieldText = Database.DatabaseServer == DatabaseServerType.SqlServer ?
                SqlFieldDefinition.GetText( Database.ServerVersion, Database.Schema,
                    MsSqlExtensions.GetTableNameOnly( Database.Schema, TableName ),
                    MsSqlExtensions.GetFieldNameOnly( fieldName ), type, size,
                    nullable, true, defaultValue, defaultConstraint ) :
                PostgreSqlFieldDefinition.GetText( Database.ServerVersion, Database.Schema,
                    CommonSqlExtensions.GetTableNameOnly( Database.Schema, DatabaseServerType.PostgreSql, TableName ),
                    Field( fieldName ), type, size, nullable, true, defaultValue, defaultConstraint );

            // Identical definition texts are stored once, so adding the same column with the same
            // settings twice yields one column; the same name with a different type produces two
            // entries.
            if ( !_fields.Contains( fieldText ) )
            {
                _fields.Add( fieldText );
            }
        }

        public override void GetSqlText( StringBuilder builder )
        {
            CheckFields();
            // The result has the shape "CREATE TABLE <name>  (<field1>,<field2>)" followed by a
            // line break.
            builder.Append( "CREATE TABLE " + TableName + " " ).Append( " (" );
            BuildFieldsList( builder );
            builder.Append( ')' ).AppendLine();
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            CheckFields();
            builder.Append( "CREATE TEMPORARY TABLE " + TableName + " " ).Append( " (" );
            BuildFieldsList( builder );
            // ON COMMIT DROP removes the temporary table when the surrounding transaction commits.
            builder.Append( ")  ON COMMIT DROP " ).AppendLine();
        }

        /// <summary>
        /// Throws when no field was added, so a statement with an empty column list is never
        /// produced.
        /// </summary>
        private void CheckFields()
        {
            if ( _fields.Count == 0 )
            {
                throw new InvalidOperationException( "Fields.Count == 0" );
            }
        }

        /// <summary>
        /// Fields are joined by bare commas; the first field, primary key or not, gets no leading
        /// comma.
        /// </summary>
        private void BuildFieldsList( StringBuilder builder )
        {
            var first = true;
            foreach ( var fieldName in _fields )
            {
                if ( EnablePrimaryKey & first )
                {
                    builder.Append( fieldName + " PRIMARY KEY" );
                    first = false;
                }
                else
                {
                    if ( !first ) // добавление "," перед обработкой полей для читаемости кода
                    {
                        builder.Append( ',' );
                    }
                    builder.Append( fieldName ?? "" );
                    first = false;
                }
            }
        }

        public override object ExecuteOracle( ExecuteType type )
        {
            throw new NotSupportedException();
        }
        public override void GetOracleText( StringBuilder builder )
        {
            throw new NotSupportedException();
        }
    }
}
