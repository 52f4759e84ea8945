/*
 * Finds sequences marked as lagged and reports each one as a diagnostic error. Create picks the
 * subclass for the server type. Run calls GetLaggedSequences, which checks that the server
 * supports sequences, reads the sequences, fills in their column maxima and keeps only those with
 * IsLagged set. A separate list of query records can be stored with SetLaggedSequencesData and
 * read back through GetLaggedSequencesInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	internal abstract class LaggedSequencesDiagnostics : DatabaseDiagnostics
	{
		internal const string SequenceNameString = "sequence_name";
		internal const string LastValueString = "last_value";
		internal const string ColumnNameString = "column_name";
		internal const string MaxColumnValueString = "max_column_value";

		private List<IQueryResultRecord> _laggedSequences = new();

		protected internal LaggedSequencesDiagnostics() : base(DatabaseDiagnosticsTypes.LaggedSequencesDiagnostics) {  }

		/// <summary>
		/// Any server type other than SQL Server, Oracle or PostgreSQL throws
		/// PlatformNotSupportedException, and its message names the method, the parameter and the
		/// value.
		/// </summary>
		internal static LaggedSequencesDiagnostics Create(DatabaseServerType serverType)
		{
			return serverType switch
			{
				DatabaseServerType.SqlServer => SqlServerLaggedSequencesDiagnostics.Create(),
				DatabaseServerType.Oracle => OracleLaggedSequencesDiagnostics.Create(),
				DatabaseServerType.PostgreSql => PostgreSqlLaggedSequencesDiagnostics.Create(),
				_ => throw new PlatformNotSupportedException(string.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType))
			};
		}

		internal override void Run(DatabaseDiagnosticsContext context)
		{
			// An empty result leaves NoErrors and the output untouched. Each lagged sequence sets
			// NoErrors to false and writes an error, then a detail line with the sequence's name,
			// table, column, column maximum and last value.
			GetLaggedSequences(context).ForEach(x =>
			{
				context.NoErrors = false;

				DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorLaggedSequenceDiagnostics);
				DatabaseDiagnosticsInformingHelper.WriteInfo(context, Resources.ErrorLaggedSequenceDiagnosticsDetails, x.Name,
					x.TableName, x.ColumnName, x.MaxColumnValue, x.LastValue, Environment.NewLine);
			});
		}

		protected List<IQueryResultRecord> GetLaggedSequencesInfo(DatabaseDiagnosticsContext context)
		{
			// This is the same support check as in GetLaggedSequences. Until
			// SetLaggedSequencesData is called, the field still holds the empty list it was
			// created with.
			if (!context.DatabaseInfo.Database.Features.IsSupported_Sequences)
				throw new DatabaseDiagnosticsException(string.Format(Resources.DatabaseServerDoesNotSupportSequences,
					context.DatabaseInfo.DatabaseServer.EnumToString(), context.DatabaseInfo.DatabaseServerVersion));
			return _laggedSequences;
		}

		protected IEnumerable<SequenceInfo> GetLaggedSequences(DatabaseDiagnosticsContext context)
		{
			if (!context.DatabaseInfo.Database.Features.IsSupported_Sequences)
				throw new DatabaseDiagnosticsException(
					string.Format(Resources.DatabaseServerDoesNotSupportSequences, context.DatabaseInfo.DatabaseServer.EnumToString(), context.DatabaseInfo.DatabaseServerVersion));

			var allSequences = SequencesInfoReader.GetLaggedSequences(context.DatabaseInfo.Database);

			// The maxima are filled in before filtering, so the filter and the detail lines in Run
			// work on records whose MaxColumnValue is already set.
			CalcMaxColumnValues(context, allSequences);

			return GetLaggedSequences(allSequences);
		}

		/// <summary>
		/// This filter can be overridden. The base version keeps the records whose IsLagged is
		/// true, in the order they were read, and returns them as a new list.
		/// </summary>
		protected virtual List<SequenceInfo> GetLaggedSequences(List<SequenceInfo> allSequences)
		{
			return allSequences.Where(x => x.IsLagged).ToList();
		}

		protected virtual void CalcMaxColumnValues(DatabaseDiagnosticsContext context, List<SequenceInfo> allSequences)
		{
			// Overridable so a server type can compute the column maxima differently. The maxima are
			// read in a session of their own, as the context's other reads are.
			using (context.DatabaseInfo.Database.CreateSession())
				SequencesInfoReader.CalcMaxColumnValues(context.DatabaseInfo.Database, allSequences, false);
		}

		/// <summary>
		/// Stores the given list reference as it is, so a later GetLaggedSequencesInfo returns this
		/// same list.
		/// </summary>
		internal void SetLaggedSequencesData(List<IQueryResultRecord> laggedSequences)
		{
			_laggedSequences = laggedSequences;
		}
	}
}
