/*
 * Writes diagnostics messages to two places at once: each line goes to the context's Informer with
 * a colour and to its Logger. Errors are shown in red and logged at error level; information is
 * shown in white or gray and logged at information level. Skip notices are indented by four spaces
 * unless only errors are output, plus any extra indent. The Verify methods check that a table
 * exists; when it is missing they clear the context's NoErrors, print a two-line error and set
 * stop to true so the caller can abandon that check.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	internal static class DatabaseDiagnosticsInformingHelper
	{
		/// <summary>
		/// Example: with OutputOnlyErrors false and an extraIndent of two spaces, both lines start
		/// with six spaces; with it true, only the two.
		/// </summary>
		internal static void InformAboutSkippingBecauseOfNonexistentTable(this DatabaseDiagnosticsContext context, int parameterGroupId, string tableName, string extraIndent = "")
		{
			string indent = (!context.Settings.OutputOnlyErrors ? "    " : string.Empty) + extraIndent;

			WriteInfo(context, System.Drawing.Color.Gray, Resources.WarningSkipDiagnosticsNoTable, indent);
			// The indent, group id, table name and a trailing newline are passed as format
			// arguments in that order.
			WriteInfo(context, System.Drawing.Color.Gray, Resources.WarningSkipDiagnosticsNoTableDetails, indent, parameterGroupId, tableName, Environment.NewLine);
		}

		internal static void InformAboutSkippingBecauseOfUnboundParameterGroup(this DatabaseDiagnosticsContext context, int parameterGroupId, string extraIndent = "")
		{
			string indent = (!context.Settings.OutputOnlyErrors ? "    " : string.Empty) + extraIndent;

			WriteInfo(context, System.Drawing.Color.Gray, Resources.WarningSkipDiagnosticsNoParameterGroup, indent);
			WriteInfo(context, System.Drawing.Color.Gray, Resources.WarningSkipDiagnosticsNoParameterGroupDetails, indent, parameterGroupId);
		}

		internal static void VerifyAndInformIfNoTableOfSystemParameterGroup(this DatabaseDiagnosticsContext context, ParameterGroup parameterGroup, out bool stop)
		{
			// These helpers only ever clear NoErrors; stop tells the caller whether to go on with
			// this group.
			stop = !context.IsTableExist(parameterGroup.TableName);
			if (stop)
			{
				context.NoErrors = false;
				InformAboutNoTableOfSystemParameterGroup(context, parameterGroup);
			}
		}

		internal static void VerifyAndInformIfNoSystemTable(this DatabaseDiagnosticsContext context, SystemTables systemTable, out bool stop)
		{
			stop = !context.IsTableExist(systemTable);
			if (stop)
			{
				context.NoErrors = false;
				InformAboutNoSystemTable(context, systemTable);
			}
		}

		internal static void InformAboutNoSystemTable(this DatabaseDiagnosticsContext context, SystemTables systemTable)
		{
			InformAboutNoSystemTable(context, systemTable.EnumToString());
		}

		internal static void InformAboutNoTableOfSystemParameterGroup(this DatabaseDiagnosticsContext context, ParameterGroup group)
		{
			GuidKey key = group.Key;

			WriteError(context, Resources.ErrorNoSystemParameterGroupTable);
			// The group's id, guid, table name, caption and a newline are passed as format
			// arguments in that order.
			WriteError(context, Resources.ErrorNoSystemParameterGroupTableDetails, key.Id, key.Guid, group.TableName, group.Caption, Environment.NewLine);
		}

		internal static void InformAboutNoSystemTable(this DatabaseDiagnosticsContext context, string tableName)
		{
			WriteError(context, Resources.ErrorNoSystemTable);
			WriteError(context, Resources.ErrorNoSystemTableDetails, tableName);
		}

		internal static void WriteError(this DatabaseDiagnosticsContext context, string message, params object[] args)
		{
			// Format runs only when args are present, so a message with literal braces is printed
			// unchanged when called without arguments.
			string msg = args.IsNullOrEmpty() ? message : string.Format(message, args);
			context.Informer.WriteLine(msg, System.Drawing.Color.Red);

			context.Logger.LogError(msg);
		}

		internal static void WriteInfo(this DatabaseDiagnosticsContext context, string message, params object[] args)
		{
			// A null colour makes the private overload fall back to white.
			WriteInfo(context, null, message, args);
		}

		private static void WriteInfo(DatabaseDiagnosticsContext context, System.Drawing.Color? consoleColor, string message, params object[] args)
		{
			string msg = args.IsNullOrEmpty() ? message : string.Format(message, args);
			context.Informer.WriteLine(msg, consoleColor ?? System.Drawing.Color.White);

			context.Logger.LogInformation(msg);
		}
	}
}
