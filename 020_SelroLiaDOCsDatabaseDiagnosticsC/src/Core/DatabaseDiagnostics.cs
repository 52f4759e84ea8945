/*
 * Base for database diagnostic checks, where each subclass keeps a diagnostics type and does its
 * work in Run against a shared context. The static helpers write a banner framed by FourStars
 * lines to the context's informer and log the same text at information level. The banner is yellow
 * on begin, green on end and red on fail. The instance overloads pass the stored Type, and
 * CleanUpContext clears the informer's running-note object name.
 */
using System;
using System.Drawing;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.ServerResources.Attributes;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	public abstract class DatabaseDiagnostics
	{
		/// <summary>
		/// Subclasses do their check here; the Info helpers later read the same context's informer,
		/// logger, NoErrors flag and fail message.
		/// </summary>
		internal abstract void Run(DatabaseDiagnosticsContext context);

		protected internal DatabaseDiagnostics(DatabaseDiagnosticsTypes diagnosticsType)
		{
			Type = diagnosticsType;
		}

		internal DatabaseDiagnosticsTypes Type { get; }

		internal static void InfoBegin(DatabaseDiagnosticsContext context, DatabaseDiagnosticsTypes diagnosticsType)
		{
			var informer = context.Informer;
			var logger = context.Logger;

			var info = string.Format(Properties.Resources.DatabaseDiagnosticsBegin, diagnosticsType.GetLocalizedDescription());

			informer.WriteLine()
				.WriteLine(Properties.Resources.FourStars, Color.Yellow)
				.WriteLine(info, Color.Yellow)
				.WriteLine(Properties.Resources.FourStars, Color.Yellow);
			logger.LogInformation(info);
		}

		internal static void InfoEnd(DatabaseDiagnosticsContext context, DatabaseDiagnosticsTypes diagnosticsType)
		{
			var informer = context.Informer;
			var logger = context.Logger;

			// The no-errors line appears only when the context reports no errors, but the green
			// closing banner is written either way.
			if (context.NoErrors)
			{
				informer
					.WriteLine()
					.WriteLine(Properties.Resources.InfoDatabaseDiagnosticsNoErrors)
					.WriteLine();
				logger.LogInformation(Properties.Resources.InfoDatabaseDiagnosticsNoErrors);
			}

			var info = string.Format(Properties.Resources.DatabaseDiagnosticsEnd, diagnosticsType.GetLocalizedDescription());
			informer
				.WriteLine(Properties.Resources.FourStars, Color.Green)
				.WriteLine(info, Color.Green)
				.WriteLine(Properties.Resources.FourStars, Color.Green);
			logger.LogInformation(info);
		}

		internal static void InfoFail(DatabaseDiagnosticsContext context, DatabaseDiagnosticsTypes diagnosticsTypes)
		{
			var informer = context.Informer;
			var logger = context.Logger;
			// The context's fail message comes first, then the red banner naming the type; both
			// are logged at information level, not as errors.
			informer.WriteLine()
				.WriteLine(context.DiagnosticsFailMessage, Color.Red)
				.WriteLine();
			logger.LogInformation(context.DiagnosticsFailMessage);

			var info = string.Format(Properties.Resources.DatabaseDiagnosticsFail, diagnosticsTypes.GetLocalizedDescription());
			informer.WriteLine(Properties.Resources.FourStars, Color.Red)
				.WriteLine(info, Color.Red)
				.WriteLine(Properties.Resources.FourStars, Color.Red);
			logger.LogInformation(info);
		}

		/// <summary>
		/// These overloads let a subclass report under its own Type, while the static forms serve
		/// callers holding only a type value.
		/// </summary>
		internal void InfoBegin(DatabaseDiagnosticsContext context)
		{
			InfoBegin(context, Type);
		}

		internal void InfoEnd(DatabaseDiagnosticsContext context)
		{
			InfoEnd(context, Type);
		}

		internal void InfoFail(DatabaseDiagnosticsContext context)
		{
			InfoFail(context, Type);
		}

		/// <summary>
		/// An override that skips this base call leaves the informer's running-note object name
		/// set.
		/// </summary>
		internal virtual void CleanUpContext(DatabaseDiagnosticsContext context)
		{
			context.Informer.ClearObjectNameForRunningNote();
		}
	}
}
