using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
	/// <summary>
	/// Сравнивает задачи сервера базы по весу
	/// </summary>
	public class ServerTaskRatingComparer : IComparer<IServerTask>
	{
		/// <summary>
		/// Возвращает компаратор по возрастанию веса
		/// </summary>
		public static ServerTaskRatingComparer CompareAscending { get; } = new ServerTaskRatingComparer(isAscending: true);

		/// <summary>
		/// Возвращает компаратор по убыванию веса
		/// </summary>
		public static ServerTaskRatingComparer CompareDescending { get; } = new ServerTaskRatingComparer();

		/// <summary>
		/// Возвращает флаг, определяющий порядок сортировки.
		/// </summary>
		public bool IsAscending { get; private set; }

		/// <summary>
		/// Private so that only the two static instances exist; the default false makes
		/// CompareDescending sort by falling weight.
		/// </summary>
		private ServerTaskRatingComparer(bool isAscending = false) => IsAscending = isAscending;

		/// <summary>
		/// Compares the specified IServerTask objects
		/// </summary>
		/// <param name="x">The first IServerTask object to compare.</param>
		/// <param name="y">The second IServerTask object to compare.</param>
		/// <returns>negative - is X&lt; Y; positive – is X&gt;Y; zero – is X=Y.</returns>
		/// <remarks>Returns 0 if any IServerTask objects are null or have null TaskParams property.</remarks>
		public int Compare(IServerTask x, IServerTask y)
		{
			// A null task or null TaskParams counts as equal, so such tasks keep no defined place
			// in a sort rather than throwing.
			if (x == null || y == null || x.TaskParams == null || y.TaskParams == null)
			{
				return 0;
			}

			// Descending swaps the operands instead of negating the result, so there is no
			// overflow case to worry about.
			return IsAscending ? x.TaskParams.Rating.CompareTo(y.TaskParams.Rating) : y.TaskParams.Rating.CompareTo(x.TaskParams.Rating);
		}
	}

	/// <summary>
	/// Предоставляет базовый класс для объединения задач сервера базы в одну
	/// </summary>
	public abstract class ServerTasksMerge : IServerTasksMerge
	{
		/// <summary>
		/// Возвращает значение, указывающее поддерживается ли тип задачи.
		/// </summary>
		/// <param name="task">Задача.</param>
		/// <returns>Значение, указывающее что тип задачи поддерживается</returns>
		public abstract bool Supported(IServerTask task);

		/// <summary>
		/// Выполняет объединение группы задач.
		/// </summary>
		/// <param name="tasks">Список объединяемых задач.</param>
		/// <returns>Результирующий список задач образованный путём объединения.</returns>
		public abstract List<IServerTask> Merge(List<IServerTask> tasks);

		/// <summary>
		/// Выполняет разбиение задач на группы с общими свойствами.
		/// </summary>
		/// <param name="tasks">Список задач.</param>
		/// <returns>Список групп задач.</returns>
		public virtual List<List<IServerTask>> ExtractGroups(List<IServerTask> tasks)
		{
			var groups = new List<List<IServerTask>>();
			if (tasks == null || tasks.Count == 0)
			{
				return groups;
			}
			// Unsupported tasks never join a group, so MergeGroups leaves them where they were in
			// the result.
			var supportedTasks = tasks.FindAll(task => Supported(task));
			if (supportedTasks.Count == 0)
			{
				return groups;
			}

			// Each task is compared only with the first member of each group, so merging is judged
			// against the group's first task, not against every member.
			for (var i = 0; i < supportedTasks.Count; i++)
			{
				IServerTask t = supportedTasks[i];
				if (groups.Count == 0)
				{
					groups.Add(new List<IServerTask> { t });
					continue;
				}

				for (var j = 0; j < groups.Count; j++)
				{
					// The loop keeps going after a match, but t is null by then, so a task joins
					// at most the first group that accepts it.
					if (groups[j][0].CanBeMergedWith(t))
					{
						groups[j].Add(t);
						t = null;
					}
				}

				// A task that no group head accepts starts a new group; with tasks A, B, C where
				// only C matches A, the groups are [A, C] and [B].
				if (t != null)
				{
					groups.Add(new List<IServerTask> { t });
				}
			}

			return groups;
		}

		/// <summary>
		/// Объединяет готовые группы задач и формирует результирующий список.
		/// Если объединение неуспешно в элемент попадет исходная задача.
		/// </summary>
		/// <param name="tasks">Список объединяемых групп задач.</param>
		/// <returns>Результирующий список задач.</returns>
		public virtual List<IServerTask> MergeGroups(List<IServerTask> tasks)
		{
			// A copy, so the caller's list is unchanged and tasks outside every group keep their
			// order.
			var result = new List<IServerTask>(tasks);
			var groups = ExtractGroups(tasks);
			if (groups.Count == 0)
			{
				return result;
			}

			for (var i = 0; i < groups.Count; i++)
			{
				List<IServerTask> group = groups[i];
				// A group of one has nothing to merge with and stays as it is.
				if (group.Count < 2)
				{
					continue;
				}

				// Taken before the removals, so the merged tasks go where the group's first task
				// was.
				var position = result.IndexOf(group[0]);
				List<IServerTask> mergedTasks = Merge(group);
				// A null or empty Merge result leaves the group's original tasks in place.
				if (mergedTasks == null || mergedTasks.Count <= 0)
				{
					continue;
				}

				group.ForEach(t => result.Remove(t));
				result.InsertRange(position, mergedTasks);
			}

			return result;
		}
	}
}
