namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос, который может быть частью объединения UNION / UNION ALL.
	/// </summary>
	public interface ISupportUnionQuery
	{
	}
}
