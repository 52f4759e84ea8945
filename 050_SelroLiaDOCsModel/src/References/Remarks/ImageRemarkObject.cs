/*
 * Declares an image remark object kind that adds nothing to its base class.
 */
namespace SelroLia.DOCs.Model.References.Remarks
{
	public class ImageRemarkObject : RemarkReferenceObject
	{
		internal ImageRemarkObject( RemarksReference reference ) : base( reference )
		{
		}
	}
}
