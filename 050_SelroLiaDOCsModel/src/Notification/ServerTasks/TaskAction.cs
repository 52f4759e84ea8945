using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	/// <summary>
	/// Действие задачи (например: выполнение макроса).
	/// </summary>
	public abstract class TaskAction
	{
		protected TaskAction()
		{
		}

		/// <summary>
		/// Имя действия.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="context">Контекст выполнения действия.</param>
		/// <returns>Результат выполнения.</returns>
		public abstract TaskActionResult Execute(Macros.MacroContext context);

		/// <summary>
		/// Offline.
		/// Асинхронно возвращает имя действия.
		/// </summary>
		/// <param name="token">Токен отмены.</param>
		/// <returns>Вернет имя действия.</returns>
		public virtual ValueTask<string> GetNameAsync(CancellationToken token = default)
		{
			// The default wraps the synchronous Name; override it when getting the name needs
			// server access.
			return new(Name);
		}

		/// <summary>
		/// Called after deserialization so that actions can take back the connection, which is not
		/// serialized.
		/// </summary>
		internal void RaiseDeserialized(ServerConnection connection)
		{
			OnDeserialized(connection);
		}

		protected virtual void OnDeserialized(ServerConnection connection)
		{
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
