/*
 * Loads SQL for a resource name from the query repository for the current server type. It then
 * fills placeholders, optionally formats positional parameters, preprocesses the text and runs it
 * as a non-query inside the session that DatabaseAction.Run opens and commits.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class QueryAction : SetupAction
	{
		/// <summary>
		/// This constructor sets no Name, so Visible is false.
		/// </summary>
		protected QueryAction(string resourceName, SqlValidatorMode validatorMode, params string[] parameters)
		{
			ResourceName = resourceName;
			Parameters = parameters;
			ValidatorMode = validatorMode;
		}

		public QueryAction(string resourceName, SqlValidatorMode validatorMode, string actionName, params string[] parameters) : base(actionName)
		{
			ResourceName = resourceName;
			Parameters = parameters;
			ValidatorMode = validatorMode;
		}

		public virtual string DatabaseName { get; set; }

		public virtual string DatabaseVersion { get; set; }

		public virtual string ProgramVersion { get; set; }

		public string[] Parameters { get; set; }

		protected virtual string ResourceName { get; }

		protected virtual SqlValidatorMode ValidatorMode { get; }

		public override bool Visible => !string.IsNullOrWhiteSpace(Name);

		protected override void Run(DatabaseSession session)
		{
			ProductConfiguration.SetCurrentThreadCulture();

			var query = GetQuery(session);
			// Empty resource text turns the step into a no-op that the base Run still records and
			// commits.
			if (string.IsNullOrEmpty(query))
			{
				return;
			}

			try
			{
				// Explicit property values win; otherwise the gateway's database name and the
				// built-in version defaults are used.
				query = query
					.Replace("{DatabaseName}", this.DatabaseName ?? this.Database.DatabaseName)
					.Replace("{DatabaseVersion}", this.DatabaseVersion ?? 180003000.ToString())
					.Replace("{ProgramVersion}", this.ProgramVersion ?? "18.0.3.0");

				// Formatting happens only when parameters exist. For example, "drop {0}" with
				// ["t1"] becomes "drop t1", but any other brace must then be doubled.
				if (!Parameters.IsNullOrEmpty())
				{
					query = string.Format(query, Parameters);
				}

				var queryRaw = Database.Preprocessor.PreprocessSql(query);
				new RawQuery(Database, queryRaw, true).ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// Any failure is wrapped with the resource name and parameters, which keeps the
				// original exception as the inner one.
				throw new InvalidOperationException($"Ошибка выполнения QueryAction. Resource name: {ResourceName}; Parameters: {ObjectToStringConverter.Convert(Parameters)}", e);
			}
		}

		protected virtual string GetQuery(DatabaseSession session)
		{
			// The session is only null-checked here; the query comes from the repository.
			if (session == null)
				throw new ArgumentNullException(nameof(session));
			return Repository.GetQuery(Database.DatabaseServer, ResourceName, ValidatorMode);
		}
	}
}
