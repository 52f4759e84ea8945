/*
 * Finds reports for macro code by name or id, optionally narrowed to one reference, and returns
 * them wrapped as ReportRef or Отчёт. Both public finders share FindReport, which searches a
 * ReportReference opened on the macro context's connection at construction.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public class ReportReferenceAccessor : MarshalByRefObject, IProxyValue
	{
		internal MacroContext Context { get; }

		internal ReportReference Reference { get; }

		internal ReportReferenceAccessor(MacroContext macroContext)
		{
			Context = macroContext ?? throw new ArgumentNullException(nameof(macroContext));

			Context.Register(this);

			Reference = new ReportReference(macroContext.Connection);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		[Types.Info(Types.Language.EN)]
		public ReportRef Find(string name, string referenceName = null)
		{
			var report = FindReport(name, referenceName);

            return report != null
				? ReportRef.CreateInstance(report, Context)
				: null;
		}

		[Types.Info(Types.Language.RU, Key = nameof(Find))]
		public Отчёт Найти(string имя, string имяСправочника = null)
		{
			var report = FindReport(имя, имяСправочника);

            return report != null
				? Отчёт.CreateInstance(report, Context)
				: null;
		}

		/// <summary>
		/// Предоставление реального значения
		/// </summary>
		public object GetRealValue()
		{
			return Reference;
		}

		private Report FindReport(string name, string referenceName)
		{
			// A name that parses as a GUID is looked up by id; any other name is matched against
			// the report name parameter.
			if (string.IsNullOrWhiteSpace(name))
				return null;

			var referenceGuid = GetReferenceGuid(referenceName);

            Report report;

			if (Guid.TryParse(name, out var id))
			{
				report = Reference.Find(id) as Report;

				// With no reference filter, or with no report for the id, the id lookup result is
				// returned as is; with a filter, a report whose Reference field differs gives
				// null.
				if (string.IsNullOrWhiteSpace(referenceGuid) || report == null)
					return report;

				return report[OutputDocument.Fields.Reference].Value.ToString() == referenceGuid
					? report
					: null;
			}

			var reportNameParameter = Reference.ParameterGroup.Parameters.Find(OutputDocument.Fields.Name);
			var references = Reference.Find(reportNameParameter, name);
			if (references.Count == 0)
				return null;

			// When several reports share the name, the first whose Reference field string equals
			// the filter is taken, or simply the first when there is no filter.
			report = !string.IsNullOrWhiteSpace(referenceGuid)
				? references.FirstOrDefault(r => r[OutputDocument.Fields.Reference].Value.ToString() == referenceGuid) as Report
				: references.FirstOrDefault() as Report;

            return report;
        }

		private string GetReferenceGuid(string referenceName)
		{
			// Converts a reference name or GUID into the Guid.ToString form that FindReport
			// compares against. An unknown name gives null, so the search then runs without a
			// reference filter.
			if (referenceName == null) return null;
			
			if (Guid.TryParse(referenceName, out var referenceId))
				return referenceId.ToString();

			var referenceInfo = Context.Connection.ReferenceCatalog.Find(referenceName);
			if (referenceInfo == null) return null;
			
			return referenceInfo.Guid.ToString();
		}
	}
}
