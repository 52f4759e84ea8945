using System;

namespace SelroLia.Reporting
{
	/// <summary>
	/// A named value a set of reports (or its caller) passes to the reports it generates.
	/// </summary>
	[Serializable]
	public class SetOfReportsParameter
	{
		public String Name { get; set; }

		public Object Value { get; set; }

		public Boolean IsConstant { get; set; }
	}
}
