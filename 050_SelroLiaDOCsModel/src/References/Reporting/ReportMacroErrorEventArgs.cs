/*
 * Event data for a failed report macro: the exception, the object being processed, the macro code
 * and the column name. Properties are fixed at construction.
 */
using System;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportMacroErrorEventArgs : EventArgs
	{
		#region Construction

		public ReportMacroErrorEventArgs( Exception error, ReferenceObject @object, String macroCode, String columnName )
		{
			Error = error;
			Object = @object;
			MacroCode = macroCode;
			ColumnName = columnName;
		}

		#endregion

		public Exception Error { get; private set; }
		public ReferenceObject Object { get; private set; }
		public String MacroCode { get; private set; }
		public String ColumnName { get; private set; }
	}
}
