namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос, который выполняется как отдельная команда (и для которого можно получить план выполнения).
	/// </summary>
	public interface ICommandQuery
	{
	}
}
