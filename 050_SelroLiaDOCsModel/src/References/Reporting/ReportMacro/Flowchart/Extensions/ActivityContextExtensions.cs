/*
 * Gives flowchart activities typed access to the report macro context and to a report macro
 * provider built over it.
 */
using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro.Flowchart.Extensions
{
	public static class ActivityContextExtensions
	{
		public static ReportMacroContext GetReportMacroContext( this ActivityContext context )
		{
			return context.GetMacroContext() as ReportMacroContext;
		}

		public static ReportMacroProvider GetReportMacroProvider( this ActivityContext context )
		{
			if(context == null)
				throw new ArgumentNullException(nameof(context));

			var macroContext = context.GetReportMacroContext();
			// Without a report context no provider is requested, so callers must handle null.
			if(macroContext == null) return null;

			// The factory lambda captures macroContext, so any provider it creates is bound to
			// this report context.
			return context.GetProvider( () => new ReportMacroProvider( macroContext ) );
		}
	}
}
