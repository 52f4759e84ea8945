/*
 * Resets database sequences once per process during server setup, using a single SQL statement
 * fetched from the query repository for the current server type. Run checks a static flag and then
 * the server's feature support. Only a supported server executes the statement and sets the flag.
 * An unsupported one logs a warning and leaves the flag clear, so a later run checks again.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Сбрасывает sequences в оракле.
	/// </summary>
	public class ResetOracleSequencesAction : SetupAction
	{
		/// <summary>
		/// Static, so one successful reset is shared by every instance of this action in the
		/// process.
		/// </summary>
		private static bool _actionPerformed;

		protected virtual void SetActionAsPerformed()
		{
			_actionPerformed = true;
		}

		protected virtual bool IsActionPerformed()
		{
			return _actionPerformed;
		}

		protected override void Run(DatabaseSession session)
		{
			if (IsActionPerformed())
				return;

			var serverVersion = Database.ServerVersionString;

			if (Database.Features.IsSupported_SequencesReset)
			{
				NLogHelper.Log.Info(string.Format(Texts.SequencesSupportedInThisDbVersion, DatabaseServer, serverVersion));
				ResetSequences(Database);
				SetActionAsPerformed();
				return;
			}

			NLogHelper.Log.Warn(string.Format(Texts.SequencesNotSupportedInThisDbVersion, DatabaseServer, serverVersion));
		}

		public static void ResetSequences(DatabaseGateway database)
		{
			var sqlStatement = Repository.GetQuery(database.DatabaseServer, @"Toolkit.Sequences.ResetSequences", SqlValidatorMode.None);

			using (new FixValue<int>(database, nameof(DatabaseGateway.CommandTimeout), Timeouts.LongSetupOperationTimeout))
			{
				new RawQuery(database, database.Preprocessor.PreprocessSql(sqlStatement))
					.ExecuteNonQuery();
			}
		}

		public override string ActionComment => Texts.ResetSequencesAction;

		public override bool Visible => true;
	}
}
