/*
 * Reads the name of a SQL Server default constraint from the legacy sysobjects and syscolumns
 * views, matched either by table and column or by constraint name. Which match is used depends on
 * the constructor: when a constraint name is present it takes precedence in GetSqlText. The query
 * returns at most one row, and Oracle and PostgreSQL are not supported.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	internal class GetDefaultConstraintNameQueryBuilder : StructureQuery
	{
        private readonly string _tableName;
        private readonly string _columnName;
        private readonly string _constraintName;

		private const string _baseQueryText = @"
SELECT TOP 1
    O.NAME
FROM
    SYSOBJECTS O
    INNER JOIN SYSCOLUMNS C ON O.ID = C.CDEFAULT
    INNER JOIN SYSOBJECTS T ON C.ID = T.ID
WHERE
    O.XTYPE = 'D'";

		/// <summary>
		/// XTYPE 'D' selects default constraints, and C.CDEFAULT links a column to its default
		/// object. {0} is the table name and {1} the column name, both inserted as text inside
		/// quotes.
		/// </summary>
		internal const string SelectFirstDefaultValueConstraintByColumn = @"
SELECT TOP 1
    O.NAME
FROM
    SYSOBJECTS O
    INNER JOIN SYSCOLUMNS C ON O.ID = C.CDEFAULT
    INNER JOIN SYSOBJECTS T ON C.ID = T.ID
WHERE
    O.XTYPE = 'D' AND T.NAME = '{0}' AND C.NAME = '{1}'";

		/// <summary>
		/// {0} is the constraint name; the joins still require the constraint to be bound to a
		/// column.
		/// </summary>
		internal const string SelectFirstDefaultValueConstraintByName = @"
SELECT TOP 1
    O.NAME
FROM
    SYSOBJECTS O
    INNER JOIN SYSCOLUMNS C ON O.ID = C.CDEFAULT
    INNER JOIN SYSOBJECTS T ON C.ID = T.ID
WHERE
    O.XTYPE = 'D' AND O.NAME = '{0}'";

		public GetDefaultConstraintNameQueryBuilder( string tableName, string columnName, DatabaseGateway database )
			: base( database )
		{
            _tableName = tableName;
            _columnName = columnName;		
		}

        public GetDefaultConstraintNameQueryBuilder( string constraintName, DatabaseGateway database )
            : base( database )
        {
            _constraintName = constraintName;
        }

        /// <summary>
        /// Reported as returning a recordset so the single NAME row can be read.
        /// </summary>
        public override bool ReturnRecordset { get { return true; } }

        public override void GetSqlText( StringBuilder builder )
        {
            // A null or empty constraint name means the table-and-column constructor was used.
            if ( String.IsNullOrEmpty( _constraintName ) )
            {
                builder.AppendFormat( SelectFirstDefaultValueConstraintByColumn, _tableName, _columnName );
            }
            else
            {
                builder.AppendFormat( SelectFirstDefaultValueConstraintByName, _constraintName );
            }
        }

        public override void GetOracleText( StringBuilder builder )
        {
            throw new NotSupportedException();
        }

        public override void GetPostgreSqlText( StringBuilder builder )
        {
            throw new NotSupportedException();
        }
	}
}
