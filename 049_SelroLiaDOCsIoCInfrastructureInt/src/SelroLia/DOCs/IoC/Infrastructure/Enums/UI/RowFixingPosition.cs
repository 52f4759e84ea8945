/*
 * Row fixing position. Both is 3, which is numerically Top | Bottom, though the enum has no
 * [Flags].
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.UI
{
	public enum RowFixingPosition
	{
		None,
		Top,
		Bottom,
		Both
	}
}
