/*
 * Runs SQL text given to the constructor rather than loaded from a resource. It fills the same
 * placeholders, formats positional parameters if there are any, preprocesses the text and executes
 * it through the session's gateway.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RawQueryAction : SetupAction
	{
		public RawQueryAction(string query, string name, params string[] parameters) : base(name)
		{
			Parameters = parameters;
			Query = query;
		}

		public virtual string DatabaseName { get; set; }

		public virtual string DatabaseVersion { get; set; }

		public virtual string ProgramVersion { get; set; }

		protected string[] Parameters { get; set; }

		protected virtual string Query { get; }

		/// <summary>
		/// Any non-null name counts, including an empty one.
		/// </summary>
		public override bool Visible => Name != null;

		protected override void Run(DatabaseSession session)
		{
			ProductConfiguration.SetCurrentThreadCulture();

			var query = Query;
			// Null or whitespace-only text makes the step a no-op.
			if (string.IsNullOrWhiteSpace(query))
			{
				return;
			}

			query = query.Replace("{DatabaseName}", this.DatabaseName ?? session.Database.DatabaseName);
			query = query.Replace("{DatabaseVersion}", this.DatabaseVersion ?? 180003000.ToString());
			query = query.Replace("{ProgramVersion}", this.ProgramVersion ?? "18.0.3.0");


			string rawQuery;
			// Both branches preprocess; only string.Format differs, so braces need doubling just
			// when parameters are given.
			if (Parameters != null && Parameters.Length > 0)
			{
				query = string.Format(query, Parameters);
				rawQuery = session.Database.Preprocessor.PreprocessSql(query);
			}
			else
			{
				rawQuery = session.Database.Preprocessor.PreprocessSql(query);
			}

			ActionLogger.Trace($"RawQueryAction: Name: '{Name}'");
			// This logs the Query property as given, before placeholders and parameters are
			// applied.
			ActionLogger.Trace($"RawQueryAction: Query: '{Query}'");
			session.Database.ExecuteNonQuery(rawQuery);
		}
	}
}
