/*
 * Class object for output documents; it exposes its owning ReportTypes tree and tells whether it
 * inherits the Report or SetOfReports class.
 */
using System;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportType : ClassObject
	{
		internal ReportType( ReportTypes owner )
			: base( owner )
		{
		}

		#region Properties

		public new ReportTypes Classes
		{
			get { return (ReportTypes)base.Classes; }
		}

		/// <summary>
		/// True when this class is the Report class or derives from it, per IsInherit.
		/// </summary>
		public Boolean IsReport
		{
			get
			{
				return IsInherit( ReportTypes.Keys.Report );
			}
		}

		public Boolean IsSetOfReports
		{
			get { return IsInherit( ReportTypes.Keys.SetOfReports ); }
		}

		#endregion
	}
}
