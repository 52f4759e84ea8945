/*
 * Three in-place edit modes with explicit values: Default 0, Allowed 1, Forbidden 2.
 */
namespace SelroLia.DOCs.Model.Structure.Builders
{
	public enum InplaceEditType
	{
		Default = 0,
		Allowed = 1,
		Forbidden = 2
	}
}
