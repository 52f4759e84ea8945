using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Reporting.CAD.MacroGenerator.Macros
{
    /// <summary>
    /// Base class for reporting macros.
    /// </summary>
    public class ReportGenerationBaseMacro : DynamicMacro
    {
        #region  Constructors

        /// <summary>
        /// Initializes a instance of the <see cref="ReportGenerationBaseMacro"/> class.
        /// </summary>
        public ReportGenerationBaseMacro() : base(true)
        {
            // Makes the reporting assembly available to compiled report scripts.
            References.Add("SelroLia.Reporting.CAD.dll");
        }

        #endregion
    }
}
