/*
 * Declares a PDF remark object kind that adds nothing to its base class.
 */
namespace SelroLia.DOCs.Model.References.Remarks
{
	public class PdfRemarkObject : RemarkReferenceObject
	{
		internal PdfRemarkObject( RemarksReference reference ) : base( reference )
		{
		}
	}
}
