/*
 * Holds shared name constants for system data set tables and columns. These cover the "~Result"
 * table with its ObjectId, LinkPk and InstanceId columns, the Links and Instances tables, and the
 * "~LinkData" table with its ReferenceId and Version columns.
 */
namespace SelroLia.DOCs.Data
{
	public static class SystemDataSetTables
	{
		public static readonly string ResultTable = "~Result";
		public static readonly string ResultObjectIdField = "ObjectId";
		public static readonly string ResultLinkPkField = "LinkPk";
		public static readonly string ResultInstanceIdField = "InstanceId";
		public static readonly string LinksTable = "Links";
		public static readonly string InstancesTable = "Instances";

		public static readonly string LinkDataTable = "~LinkData";
		public static readonly string LinkDataReferenceField = "ReferenceId";
		public static readonly string LinkDataVersionField = "Version";
	}
}
