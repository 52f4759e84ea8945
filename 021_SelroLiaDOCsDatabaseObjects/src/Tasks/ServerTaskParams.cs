using NLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
	/// <summary>
	/// Класс, позволяющий создавать параметры потока, выполняющего задачу.
	/// </summary>
	public class ServerTaskParams
	{
		/// <summary>
		/// Создает новый экземпляр ServerTaskParams.
		/// </summary>
		public ServerTaskParams()
		{ 
		}

		/// <summary>
		/// Создает новый экземпляр ServerTaskParams указанным весом.
		/// </summary>
		/// <param name="rating">Вес задачи.</param>
		public ServerTaskParams(int rating = 1) => Rating = rating;

		/// <summary>
		/// Меняет вес задачи.
		/// </summary>
		public int Rating { get; set; } = 1;

		/// <summary>
		/// Меняет Базу.
		/// </summary>
		public DatabaseGateway Database { get; set; }
	}
}
