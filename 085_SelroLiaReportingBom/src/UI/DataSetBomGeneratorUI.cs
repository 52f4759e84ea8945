using System;

namespace SelroLia.Reporting.Bom.UI
{
	/// <summary>
	/// A BOM generator whose template design the user edits in the generator's own designer.
	/// </summary>
	public abstract class DataSetBomGeneratorUI : DataSetBomGenerator, ICustomizableReportGenerator
	{
		/// <summary>
		/// Opens the template design for editing; true when the design was changed.
		/// </summary>
		public abstract bool CustomizeDesign(ref byte[] data, IReportGenerationContext context, IntPtr owner);
	}
}
