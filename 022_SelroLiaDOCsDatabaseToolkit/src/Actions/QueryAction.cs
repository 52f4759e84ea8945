/*
 * Runs one SQL script taken from the query repository for the session's database server. Before
 * running it, the script's named placeholders are filled in, positional parameters are applied,
 * and the database preprocessor is run over the text. A null, empty or whitespace script does
 * nothing. The action is visible only when it has a name, so the protected constructor, which sets
 * no name, gives a hidden action.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class QueryAction : SetupAction
	{
		public string[] Parameters { get; set; }

		protected virtual string Resource { get; private set; }

		public virtual string DatabaseName { get; set; }

		public virtual string DatabaseVersion { get; set; }

		public virtual string ProgramVersion { get; set; }

		protected QueryAction( string resource, params string[] parameters )
		{
			Parameters = parameters;
			Resource = resource;
		}

		public QueryAction( string resource, string name, params string[] parameters ) : base( name )
		{
			Parameters = parameters;
			Resource = resource;
		}

		protected override void Run( DatabaseSession session )
		{
			ProductConfiguration.SetCurrentThreadCulture();

			var query = GetQuery( session );
			if ( string.IsNullOrWhiteSpace( query ) )
				return;

			// The named placeholders are replaced before string.Format, which would otherwise
			// throw on tokens like {DatabaseName}. Any of the three values left null falls back to
			// the session's database name or a fixed default.
			query = query.Replace( "{DatabaseName}", DatabaseName ?? session.Database.DatabaseName )
				.Replace( "{DatabaseVersion}", DatabaseVersion ?? 15045.ToString() )
				.Replace( "{ProgramVersion}", ProgramVersion ?? "15.1.0.500" );
			// string.Format runs only when parameters are given. In that case any other literal
			// braces in the script must be doubled, but without parameters they pass through
			// unchanged.
			if ( Parameters != null && Parameters.Length > 0 )
				query = string.Format( query, Parameters );

			var sql = session.Database.Preprocessor.PreprocessSql( query );

			ToolkitLogger.NLog.Trace( $"{nameof(QueryAction)}" );
			ToolkitLogger.NLog.Trace( $"Query resource: '{Resource}'" );
			session.Database.ExecuteNonQuery( sql, -1 );
		}

		protected virtual string GetQuery( DatabaseSession session )
		{
			return Repository.GetQuery(session.Database.DatabaseServer, Resource);
		}

		public override bool Visible => Name != null;
	}
}
