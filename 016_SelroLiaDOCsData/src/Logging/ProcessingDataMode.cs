/*
 * Three modes with implicit values: CreateOrUpdate 0, Delete 1, Structure 2.
 */
namespace SelroLia.DOCs.Data.Logging
{
	public enum ProcessingDataMode
	{
		CreateOrUpdate,
		Delete,
		Structure
	}
}
