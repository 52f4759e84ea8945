/*
 * Declares a remark object kind that adds nothing to its base class.
 */
namespace SelroLia.DOCs.Model.References.Remarks
{
	public class CadRemarkObject : RemarkReferenceObject
	{
		internal CadRemarkObject( RemarksReference reference ) : base( reference )
		{
		}
	}
}
