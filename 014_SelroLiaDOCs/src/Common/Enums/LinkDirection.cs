/*
 * Lists three link directions: both ways, from master, or from slave.
 */
namespace SelroLia.DOCs.Common.Enums
{
	public enum LinkDirection
	{
		TwoWay,
		FromMaster,
		FromSlave,
	}
}
