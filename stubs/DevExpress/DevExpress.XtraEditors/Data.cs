// Stand-in for DevExpress.Data: the kinds of unbound grid columns.
namespace DevExpress.Data
{
	public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}
