/*
 * Builds diagnostic procedure objects for one database server type from their settings. CreateMany
 * walks the settings list. For each entry it maps the entry's Type through the central switch to
 * the matching procedure class's own Create(serverType). It then passes the new object and the
 * entry to Init, which checks that neither is null. The variant that takes session settings looks
 * the matching entry up by the created procedure's Type. Only single named members of
 * DatabaseDiagnosticsTypes are accepted; None and combined flag values end in
 * DatabaseDiagnosticsException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerSetup.Actions.Diagnostics;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Factory
{
	internal static class DatabaseDiagnosticsFactory
	{
		/// <summary>
		/// Maps exactly one enum member to a procedure instance. Because the enum is a Flags type,
		/// a value such as 33 (SystemTablesDiagnostics | TableNamesDiagnostics) matches no case.
		/// Like None, it reaches the default branch, whose message carries the method, the
		/// parameter name and the value.
		/// </summary>
		private static DatabaseDiagnostics Create(DatabaseServerType serverType, DatabaseDiagnosticsTypes diagnosticsType)
		{
			DatabaseDiagnostics result;

			switch (diagnosticsType)
			{
				case DatabaseDiagnosticsTypes.SystemTablesDiagnostics:
					result = Procedures.SystemTablesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.SystemColumnsDiagnostics:
					result = Procedures.SystemColumnsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.InitialParameterGroupsDiagnostics:
					result = Procedures.InitialParameterGroupsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.InitialParametersDiagnostics:
					result = Procedures.InitialParametersDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.DatabaseObjectsDiagnostics:
					result = Procedures.DatabaseObjectsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.TableNamesDiagnostics:
					result = Procedures.TableNamesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.FieldNamesDiagnostics:
					result = Procedures.FieldNamesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.SimpleHierarchyDiagnostics:
					result = Procedures.SimpleHierarchyDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.ReferencesLinkedObjectsDiagnostics:
					result = Procedures.ReferencesLinkedObjectsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.ReferenceFilesDiagnostics:
					result = Procedures.ReferenceFilesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.ReferencesTypedObjectsDiagnostics:
					result = Procedures.ReferencesTypedObjectsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.ComplexHierarchyCyclesDiagnostics:
					result = Procedures.ComplexHierarchyCyclesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.LaggedSequencesDiagnostics:
					result = Procedures.LaggedSequencesDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.LinkTableRelationsDiagnostics:
					result = Procedures.LinkTableRelationsDiagnostics.Create(serverType);
					break;
				case DatabaseDiagnosticsTypes.ForeignKeysIndexingDiagnostics:
					result = Procedures.ForeignKeysIndexingDiagnostics.Create(serverType);
					break;
				default:
					throw new DatabaseDiagnosticsException($"method: \"{nameof(Create)}\"; variable: \"{nameof(diagnosticsType)}\"; value: \"{diagnosticsType}\"");
			}

			return result;
		}

		/// <summary>
		/// Picks the settings entry from the session's list rather than taking it directly, so the
		/// procedure must be created first for its Type to be known.
		/// </summary>
		private static DatabaseDiagnostics Create(DatabaseServerType serverType, DatabaseDiagnosticsSessionSettings settings, DatabaseDiagnosticsTypes diagnosticsType)
		{
			DatabaseDiagnostics result = Create(serverType, diagnosticsType);

			Init(result, settings);

			return result;
		}

		private static DatabaseDiagnostics Create(DatabaseServerType serverType, DatabaseDiagnosticsSettings diagnosticsSettings)
		{
			DatabaseDiagnostics result = Create(serverType, diagnosticsSettings.Type);

			Init(result, diagnosticsSettings);

			return result;
		}

		/// <summary>
		/// Builds the whole list eagerly, one procedure per entry and in list order. An empty list
		/// gives an empty result, and two entries with the same Type give two separate instances.
		/// The first failing entry stops the call, and no partial list is returned.
		/// </summary>
		internal static IEnumerable<DatabaseDiagnostics> CreateMany(DatabaseServerType serverType, List<DatabaseDiagnosticsSettings> diagnosticProceduresSettings)
		{
			List<DatabaseDiagnostics> result = new List<DatabaseDiagnostics>();

			foreach (DatabaseDiagnosticsSettings diagnosticProceduresSetting in diagnosticProceduresSettings)
			{
				result.Add(Create(serverType, diagnosticProceduresSetting));
			}

			return result;
		}

		private static void Init(DatabaseDiagnostics diagnostics, DatabaseDiagnosticsSessionSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			// Takes the first entry whose Type equals the procedure's Type and ignores later
			// duplicates. When none matches, the null result makes the next Init throw
			// ArgumentNullException.
			DatabaseDiagnosticsSettings? diagnosticProcedureSettings = settings.DiagnosticProceduresSettings.Where(x => x.Type.Equals(diagnostics.Type)).FirstOrDefault();

			Init(diagnostics, diagnosticProcedureSettings);
		}

		/// <summary>
		/// Only validates its arguments; nothing from the settings entry is assigned to the
		/// procedure here.
		/// </summary>
		private static void Init(DatabaseDiagnostics diagnostics, DatabaseDiagnosticsSettings? diagnosticsSettings)
		{
			if (diagnostics == null)
			{
				throw new ArgumentNullException(nameof(diagnostics));
			}

			if (diagnosticsSettings == null)
			{
				throw new ArgumentNullException(nameof(diagnosticsSettings));
			}
		}
	}
}
