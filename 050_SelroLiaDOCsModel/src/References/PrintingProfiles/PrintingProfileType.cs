/*
 * Class type for printing profiles. Classes narrows the base tree to PrintingProfileTypes, and
 * IsTimeChartPrintingProfile asks IsInherit about the class with the fixed time-chart key.
 */
namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
	using Model.Classes;

	public class PrintingProfileType : ClassObject
    {
        #region Constructors

        internal PrintingProfileType(PrintingProfileTypes owner)
            : base(owner)
        {
        }

        #endregion

        #region Properties

        public new PrintingProfileTypes Classes
        {
            get { return (PrintingProfileTypes)base.Classes; }
        }

        public bool IsTimeChartPrintingProfile
        {
            get { return IsInherit(PrintingProfileTypes.Keys.TimeChartPrintingProfile); }
        }

        #endregion
    }
}
