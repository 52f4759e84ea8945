/*
 * Exposes a Report through IReport. The id comes from the report's system fields, and the name and
 * form number are read as parameter values by fixed path keys and turned into strings. The wrapped
 * Report can be taken back through GetCoreObject.
 */
using System;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.SetOfDocuments
{
    /// <summary>
    /// Представляет адаптер для объекта <see cref="Report"/>.
    /// </summary>
    internal class ReportAdapter : IReport
    {
        /// <summary>
        /// Path keys passed to Report.GetObjectValue to read the report name and form number
        /// parameters.
        /// </summary>
        private const string s_PathToReportNameParameter = "7d2181b8-7883-40ee-92f1-1cc00aaa07cd";
        private const string s_PathToReportFormNumberParameter = "130ce39b-31e7-4bfd-ae14-31d2d147ffdd";

        private readonly Report _report;

        public ReportAdapter(Report report)
        {
            // A null report is rejected here, so every member can use _report without checking it.
            _report = report ?? throw new ArgumentNullException(nameof(report));
        }

        /// <inheritdoc />
        public int Id => _report.SystemFields.Id;

        /// <inheritdoc />
        public bool CanGenerateForClass(IClassObject classObject)
        {
            // Only a ClassObjectAdapter carries the class object the Report needs. Any other
            // IClassObject, or null, returns false without asking the report.
            return classObject is ClassObjectAdapter technologicalObject
                   && _report.CanGenerateForClass(technologicalObject.TechnologicalObjectClass, false);
        }

        /// <inheritdoc />
        public string GetName() => _report.GetObjectValue(s_PathToReportNameParameter, false).ToString();

        /// <inheritdoc />
        public string GetFormNumber() => _report.GetObjectValue(s_PathToReportFormNumberParameter, false).ToString();

        /// <inheritdoc />
        public Report GetCoreObject() => _report;

        /// <inheritdoc />
        public override string ToString() => _report.ToString();
    }
}
