/*
 * A named, described table with parameter info columns and reference item records.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Structure
{
	#region - IPDMTable -

	public interface IPDMTable
	{
		String Description { get; }
		String Name { get; }
		List<IParameterInfo> Parameters { get; }
		IList<IReferenceItem> Records { get; }
	}

	#endregion
}
