using System;
using System.Windows.Forms;

namespace SelroLia.Reporting
{
	/// <summary>
	/// A report generator: the class a report generator entry names by module and class, loaded
	/// into the client or into the preview process, which writes the report file from a context.
	/// </summary>
	public interface IReportGenerator
	{
		/// <summary>
		/// Writes the report for the context; results (report path, positions, errors...) go back
		/// into the context.
		/// </summary>
		void Generate(IReportGenerationContext context);

		/// <summary>
		/// The extension of the files the generator writes, or null when the template's is used.
		/// </summary>
		String DefaultReportFileExtension { get; }

		/// <summary>
		/// Lets the user edit the template properties kept with the report; true when they changed.
		/// </summary>
		Boolean EditTemplateProperties(ref Byte[] data, IReportGenerationContext context, IWin32Window owner);
	}

	/// <summary>
	/// A generator whose template design the user can edit.
	/// </summary>
	public interface ICustomizableReportGenerator
	{
		/// <summary>
		/// Opens the template design for editing; true when the design was changed.
		/// </summary>
		Boolean CustomizeDesign(ref Byte[] data, IReportGenerationContext context, IntPtr owner);
	}
}
