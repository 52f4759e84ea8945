using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	/// <summary>
	/// Предоставляет коллекцию копий задач сервера
	/// </summary>
	internal class ServerTaskCopyCollection
	{
		/// <summary>
		/// Инициализирует экземпляр класса <see cref="ServerTaskCopyCollection"/>
		/// </summary>
		/// <param name="tasks">Копии задач сервера</param>
		/// <param name="creationDate">Дата создания</param>
		public ServerTaskCopyCollection(IReadOnlyList<ServerTaskCopy> tasks, DateTime creationDate)
		{
			// The list is kept by reference, not copied.
			Tasks = tasks;
			CreationTime = creationDate;
		}

		/// <summary>
		/// Инициализирует экземпляр класса <see cref="ServerTaskCopyCollection"/>
		/// </summary>
		/// <param name="task">Копия задачи сервера</param>
		/// <param name="creationDate">Дата создания</param>
		public ServerTaskCopyCollection(ServerTaskCopy task, DateTime creationDate)
		: this(new[] { task }, creationDate)
		{
		}

		/// <summary>
		/// Копии задач сервера
		/// </summary>
		public IReadOnlyList<ServerTaskCopy> Tasks { get; }

		/// <summary>
		/// Дата создания
		/// </summary>
		public DateTime CreationTime { get; }

		/// <summary>
		/// Признак полности ли сформирован результирующий пакет
		/// </summary>
		public bool FullCollection { get; }

		/// <summary>
		/// Метод возвращает признак, является ли пакет задач пустым.
		/// </summary>
		public bool IsEmpty => Tasks.Count == 0;

        #region Overrides of Object

		/// <inheritdoc />
        public override string ToString() => $"Count: {Tasks.Count} Full: {FullCollection} CreationTime: {CreationTime}";

        #endregion
	}
}
