/*
 * Signals that a report file cannot be opened; it carries a general message and builds its details
 * from the stored path.
 */
using System;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.CAD.MacroGenerator
{
    [Serializable]
    public class ReportFileOpeningException : ModelException
    {
        private readonly string _reportFilePath;

        public ReportFileOpeningException(string reportReportFilePath) : base(Messages.ReportFileOpeningGeneralError)
        {
            _reportFilePath = reportReportFilePath;
        }

        public override string ErrorDetails
        {
            get
            {
                // A null or empty path gives the not-set warning; any other path is formatted into
                // the location text.
                return String.IsNullOrEmpty(_reportFilePath)
                    ? Texts.NotSetReportFilePathWarning
                    : String.Format(Texts.ReportFileLocationText,_reportFilePath);
            }
        }
    }
}
