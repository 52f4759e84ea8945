/*
 * Resets lagging sequences during server setup, once per process through a static flag that is set
 * only after the whole run completes without throwing. Run reads the lagged sequences, computes
 * their columns' maximum values, keeps those still marked lagged and hands them to a parallel
 * worker. On Oracle the sequence cache is read before this and again afterwards. The worker resets
 * each item on its own cloned gateway and session, collects deadlocked items, and retries them one
 * by one on the original gateway once the parallel pass ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Errors;
using DatabaseErrorType = SelroLia.DOCs.Data.DatabaseErrorType;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Toolkit;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Сбрасывает отставшие sequences.
	/// </summary>
	public class ResetSequencesAction : SetupAction
	{
		private static bool _actionPerformed;

		protected List<SequenceInfo> TargetSequences { get; set; }

		protected virtual void SetTargetSequences()
		{
			TargetSequences = SequencesInfoReader.GetLaggedSequences(Database);
		}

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

			var dbVersion = Database.ServerVersionString;

			if (!Database.Features.IsSupported_SequencesReset)
			{
				NLogHelper.Log.Warn(string.Format(Texts.SequencesNotSupportedInThisDbVersion, Database.DatabaseServer, dbVersion));
				return;
			}

			NLogHelper.Log.Info(string.Format(Texts.SequencesSupportedInThisDbVersion, Database.DatabaseServer, dbVersion));

			if (session.Database.DatabaseServer == Common.DatabaseServerType.Oracle)
			{
				SequencesOracleReader.OracleReadAllSequencesInfoToCache(Database);
			}

			SetTargetSequences();
			SequencesInfoReader.CalcMaxColumnValues(Database, TargetSequences);

			ResetSequences(Database, TargetSequences.Where(x => x.IsLagged).ToList());

			if (session.Database.DatabaseServer == Common.DatabaseServerType.Oracle)
			{
				SequencesOracleReader.OracleReadAllSequencesInfoToCache(Database);
			}

			SetActionAsPerformed();
		}

		private static void ResetSequences<T>(DatabaseGateway database, List<T> sequences, Action<DatabaseGateway, T> action)
		{
			var deadlockedSequences = new ConcurrentBag<T>();
			// Leaves one core free: 8 processors give 7 workers, while 1 processor gives 1.
			var maxDegreeOfParallelism = Environment.ProcessorCount > 1 ? Environment.ProcessorCount - 1 : 1;

			Parallel.ForEach(
				sequences,
				new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism },
				sequence =>
				{
					// Each worker uses its own clone and session, so parallel resets do not run
					// through the original gateway.
					using (var concurentDatabaseGateway = database.Clone())
					using (new DatabaseSession(concurentDatabaseGateway))
					{
						try
						{
							action.Invoke(concurentDatabaseGateway, sequence);
						}
						catch (QueryExecuteException qEx)
						{
							if (qEx.DatabaseErrorType == DatabaseErrorType.Deadlock)
							{
								deadlockedSequences.Add(sequence);
							}
							else
							{
								// A non-deadlock error escapes the loop; this rethrow is not
								// caught by the sibling catch below, and Parallel.ForEach reports
								// it wrapped in an AggregateException.
								throw;
							}
						}
						catch (Exception ex)
						{
							// Errors of other types are classified by server type, so deadlocks
							// reported outside QueryExecuteException are still retried.
							var errorType = DatabaseGateway.GetErrorType(concurentDatabaseGateway.DatabaseServer, ex);

							if (errorType == DatabaseErrorType.Deadlock)
							{
								deadlockedSequences.Add(sequence);
							}
							else
							{
								throw;
							}
						}
					}
				});

			if (deadlockedSequences.IsEmpty)
				return;

			// Deadlocked items are retried sequentially on the original gateway with no catch, so
			// a second failure propagates out of Run and the performed flag stays unset.
			foreach (var sequence in deadlockedSequences)
			{
				action.Invoke(database, sequence);
			}

		}

		public static void ResetSequences(DatabaseGateway database, List<SequenceInfo> sequences)
		{
			// The maximum is read again past the highest value (max + 1), as a reset by name does: the
			// lag check's maximum is the highest value itself, where a restart would repeat it.
			ResetSequences(database, sequences, (DatabaseGateway x, SequenceInfo y) => { SequencesManager.ResetSequence(x, y, true); });
		}

		public static void ResetSequences(DatabaseGateway database, List<string> sequences)
		{
			ResetSequences(database, sequences, (DatabaseGateway x, string y) => { SequencesManager.ResetSequence(x, y); });
		}

		public override string ActionComment => Texts.ResetSequencesAction;

		public override bool Visible => true;
	}
}
