using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Orders GUIDs by their 1-based position in the dictionary, and a GUID that is absent counts
	/// as -1, so it sorts first.
	/// </summary>
	public class DictionaryComparer : IComparer<Guid>
	{
		protected SortedDictionary<Guid, int> _tasksDicitionary;
		public DictionaryComparer(SortedDictionary<Guid, int> dicitionary)
		{
			_tasksDicitionary = dicitionary;
		}
		public int Compare(Guid x, Guid y)
		{
			int resX;
			int valueX = _tasksDicitionary.TryGetValue(x, out resX) ? resX : -1;
			int valueY = _tasksDicitionary.TryGetValue(y, out resX) ? resX : -1;
			// The subtraction cannot overflow, since positions are small counts.
			return valueX - valueY;
		}
	}
	/// <summary>
	/// Параметр показывающий порядковый номер задачи <br />
	/// Сами порядковые номера сохраняются в параметре <see cref="OrderParameter"/> <br />
	/// Параметр доступен только для задач, если задача не задана, то параметр не возвращает значения
	/// </summary>
	public class OrderParameter : Parameter
	{
		/// <summary>
		/// Maps child GUID to its 1-based position, kept contiguous 1..Count; null means it must be
		/// rebuilt from _XMLValue.
		/// </summary>
		protected SortedDictionary<Guid, int> _tasksDicitionary;
		protected string _XMLValue = string.Empty;

		public OrderParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		/// <summary>
		/// Builds a dotted number from the parent's number, e.g. parent "2.1" and position 3 give
		/// "2.1.3".
		/// </summary>
		protected string GetTaskNumber(BaseTaskObject task)
		{
			if (task == null) return string.Empty;
			int order;
			if (!TasksDicitionary.TryGetValue(task.SystemFields.Guid, out order))
				return string.Empty;
			BaseTaskObject parent = task.Parent as BaseTaskObject;
			string parentNum = parent != null && !string.IsNullOrEmpty(parent.Order) ? parent.Order + "." : string.Empty;
			return parentNum + order.ToString();
		}
		/// <summary>
		/// Возвращает порядковый номер задачи
		/// Если задача не задана, возвращает -1
		/// </summary>
		/// <param name="task">Ссылка на задачу</param>
		/// <returns></returns>
		public int GetTaskPostition(BaseTaskObject task)
		{
			if (task == null) return -1;
			int order;
			if (!TasksDicitionary.TryGetValue(task.Guid, out order))
				return -1;
			return order;
		}
		/// <summary>
		/// Проверка задачи
		/// Задача должна быть задана и является дочерней для родителя, к которому привязан данный параметр
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		private bool CheckTask(ReferenceObject task)
		{
			// Accepts only direct children of this parameter's task that are already in the order.
			return task != null && task.Parent == this.Task && TasksDicitionary.ContainsKey(task.SystemFields.Guid);
		}
		/// <summary>
		/// Добавление задачи в список дочерних задач, которые упорядочивает <see cref="OrderParameter"/>
		/// </summary>
		/// <param name="task">Задача, которую необходимо добавить в список дочерних задач</param>
		public void AddTask(BaseTaskObject task)
		{
			// A duplicate or null task is ignored; a new task goes to the end at Count+1.
			if (task==null || TasksDicitionary.ContainsKey(task.Guid)) return;
			SortedDictionary<Guid, int> origDictionary = new SortedDictionary<Guid, int>(this.TasksDicitionary);
			this.TasksDicitionary.Add(task.SystemFields.Guid, this.TasksDicitionary.Count + 1);
			SetModified();
			var owner = Owner.GetReferenceObject();
			// Undo is recorded only for an existing object with an undo manager that is not
			// saving.
			if (owner != null && owner.HasUndoManager && !owner.UndoManager.Saving && !owner.IsAdded)
				owner.AddUndoAction(new OrderParameterUndoAction(owner, ParameterInfo.Id, origDictionary, new SortedDictionary<Guid, int>(this.TasksDicitionary), IsModified));
		}
		/// <summary>
		/// Передвигает задачу на определенную величину вверх или вниз ( shift  0 )
		/// </summary>
		/// <param name="movedTask">Задача для передвижения</param>
		/// <param name="targetTask">Целевая задача. Ее порядковый номер ее точку отсчета</param>
		/// <param name="shift">Величина смещения от target task</param>
		public void MoveTask(BaseTaskObject movedTask,BaseTaskObject targetTask, int shift)
		{
			Guid guid = movedTask.Guid;
			Guid target=targetTask.Guid;
			// The Guid reads above run before this check, so a null argument throws instead of
			// returning.
			if (!CheckTask(movedTask) ||  !CheckTask(targetTask)) return;
			SortedDictionary<Guid, int> origDictionary = new SortedDictionary<Guid, int>(this.TasksDicitionary);

			int indexMoved = this.TasksDicitionary[guid];
			// Target is clamped to 1..Count, e.g. target 4 with shift -5 becomes 1.
			int indexTarget = Math.Max(1, Math.Min(TasksDicitionary.Count, TasksDicitionary[target] + shift));
			// Moving down shifts the tasks in between up by one, and moving up shifts them down.
			int delta = indexTarget > (indexMoved) ? -1 : 1;
			System.Guid[] tasks = new System.Guid[TasksDicitionary.Keys.Count];
			TasksDicitionary.Keys.CopyTo(tasks, 0);
			foreach (var t in tasks)
			{
				int tmp= TasksDicitionary[t];
				// True for positions between moved and target inclusive; the moved task is then
				// overwritten with indexTarget.
				if ((tmp - indexMoved)*(tmp-indexTarget)<=0)
					TasksDicitionary[t]+=delta;
			}
			TasksDicitionary[guid] = indexTarget;
			SetModified();
			var owner = Owner.GetReferenceObject();
			if (owner != null && owner.HasUndoManager && !owner.UndoManager.Saving && !owner.IsAdded)
				owner.AddUndoAction(new OrderParameterUndoAction(owner, ParameterInfo.Id, origDictionary, new SortedDictionary<Guid, int>(this.TasksDicitionary), IsModified));
		}
		/// <summary>
		/// Расставляет указанные задачи перед целевой
		/// </summary>
		/// <param name="targetTask">Целевая задачаx</param>
		/// <param name="tasks">Задачи для перемещения</param>
		public void InsertTasks(BaseTaskObject targetTask, List<ReferenceObject> tasks, bool before)
		{
			// Nothing changes unless the target and every moved task are children in the order.
			if (!CheckTask(targetTask)|| tasks.FirstOrDefault(t=>!CheckTask(t))!=null)
				return;
			SortedDictionary<Guid, int> origDictionary = new SortedDictionary<Guid, int>(this.TasksDicitionary);
			List<int> oldNumbers = tasks.Select(t => TasksDicitionary[t.Guid]).ToList();
			int targetNum = TasksDicitionary[targetTask.Guid];
			System.Guid[] taskGuids = new System.Guid[TasksDicitionary.Keys.Count];
			TasksDicitionary.Keys.CopyTo(taskGuids, 0);
			foreach (var task in taskGuids)
			{
				int index = TasksDicitionary[task];
				if (oldNumbers.Contains(index))
				{
					// Moved tasks keep their relative order, packed at the target, e.g. tasks at 1
					// and 2, target 5 before, give 3 and 4.
					index = targetNum +
							oldNumbers.Count(key => key < index) -
							oldNumbers.Count(key => key < targetNum);
					if (!before) index++;
				}
				else
				{
					// Other tasks at or after the insertion point shift up to make room, and the
					// rest close the gaps left by the moved tasks.
					if( (before && index >= targetNum) || (!before && index > targetNum) )
						index = index + tasks.Count - oldNumbers.Count(key => key < index);
					else
						index -= oldNumbers.Count(key => key < index);
				}
				TasksDicitionary[task] = index;
			}
			SetModified();
			var owner = Owner.GetReferenceObject();
			if (owner != null && owner.HasUndoManager && !owner.UndoManager.Saving && !owner.IsAdded)
				owner.AddUndoAction(new OrderParameterUndoAction(owner, ParameterInfo.Id, origDictionary, new SortedDictionary<Guid, int>(this.TasksDicitionary), IsModified));
		}
		/// <summary>
		/// Расставляет указанные задачи перед целевой
		/// </summary>
		/// <param name="targetTask">Целевая задачаx</param>
		/// <param name="tasks">Задачи для перемещения</param>
		public void InsertBefore(BaseTaskObject targetTask, List<ReferenceObject> tasks)
		{
			InsertTasks(targetTask, tasks, true);
		}
		/// <summary>
		/// Расставляет указанные задачи после целевой
		/// </summary>
		/// <param name="targetTask">Целевая задачаx</param>
		/// <param name="tasks">Задачи для перемещения</param>
		public void InsertAfter(BaseTaskObject targetTask, List<ReferenceObject> tasks)
		{
			InsertTasks(targetTask, tasks, false);
		}
		/// <summary>
		/// Удаляет задачу из списка дочерних задач, которые используются для упорядочивания
		/// </summary>
		/// <param name="task">Задача для удаления</param>
		public void RemoveTask(BaseTaskObject task)
		{
			if (!CheckTask(task)) return;
			SortedDictionary<Guid, int> origDictionary = new SortedDictionary<Guid, int>(this.TasksDicitionary);
			// Removing position 2 of 4 leaves 1, 2, 3, with the later tasks closing the gap.
			int removed = TasksDicitionary[task.SystemFields.Guid];
			TasksDicitionary.Remove(task.SystemFields.Guid);
			System.Guid[] tasks = new System.Guid[TasksDicitionary.Keys.Count];
			TasksDicitionary.Keys.CopyTo(tasks, 0);
			foreach (var t in tasks)
			{
				int tmp = TasksDicitionary[t];
				if (tmp > removed)
					TasksDicitionary[t]--;
			}
			SetModified();
			var owner = Owner.GetReferenceObject();
			if (owner != null && owner.HasUndoManager && !owner.UndoManager.Saving && !owner.IsAdded)
				owner.AddUndoAction(new OrderParameterUndoAction(owner, ParameterInfo.Id, origDictionary, new SortedDictionary<Guid, int>(this.TasksDicitionary), IsModified));
		}
		/// <summary>
		/// Удаляем все значения из параметра
		/// </summary>
		public void RemoveAllTasks()
		{
			// No undo action is recorded for this, unlike the other edits.
			TasksDicitionary.Clear();
			SetModified();
		}

		protected override object GetValue()
		{
			return Value;
		}

		public string Value
		{
			get
			{
				// The displayed number comes from the parent's order parameter, since positions
				// are stored on the parent.
				if (Task == null || !(Task.Parent is BaseTaskObject))
					return String.Empty;
				BaseTaskObject parent = (BaseTaskObject)Task.Parent;
				return parent.OrderParameter.GetTaskNumber(Task);
			}
			// Writes are ignored; the value is always computed.
			set
			{ }
		}

		protected override void SetValue(object value)
		{
		}

		public override bool IsNull
		{
			get { return false; }
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.String;
		}
		private BaseTaskObject Task
		{
			get { return (Owner as ReferenceObjectParameters).Object as BaseTaskObject; }
		}
		internal void UpdateTasksDicitionary(SortedDictionary<Guid, int> dictionary)
		{
			_tasksDicitionary = new SortedDictionary<Guid, int>(dictionary);
		}
		/// <summary>
		/// Built lazily on first access after Refresh or SetServerValue.
		/// </summary>
		internal SortedDictionary<Guid, int> TasksDicitionary
		{
			get
			{
				InitializeDictionary();
				return _tasksDicitionary;
			}
		}
		protected ProjectReference GetProjectReference()
		{
			return Task.Reference.Connection.ReferenceCatalog.Find(SpecialReference.Projects).CreateReference() as ProjectReference;
		}
		/// <summary>
		/// Сбрасывает сохраненные ранее значения, чтобы параметр при следующем обращении посчитал эти значения заново
		/// </summary>
		public void Refresh()
		{
			this._tasksDicitionary = null;
		}
		/// <summary>
		/// Метод инициализирует словарь в зависимости от формата хранения остальных параметров
		/// Отличия для раннего хранения данных для упорядочивания и текущего
		/// </summary>
		protected void InitializeDictionary()
		{
			if (this._tasksDicitionary != null) return;
			// A parameter not attached to a task orders nothing.
			if (this.Task == null)
			{
				this._tasksDicitionary = new SortedDictionary<Guid, int>();
				return;
			}
			ProjectTasksOrder tasksOrder = null;
			//try to deserialize XMLValue
			if (!string.IsNullOrEmpty(this._XMLValue))
			{
				try
				{
					tasksOrder = XmlSerializerManager.Deserialize<ProjectTasksOrder>(this._XMLValue, this.Task.Reference.Connection, true);
				}
				catch { tasksOrder = null; }
			}
			//If new
			if (tasksOrder == null)
				tasksOrder = new ProjectTasksOrder();
			//remove or add new values
			foreach (ReferenceObject child in Task.Children)
			{
				if (child == null) continue;
				var guid = child.Guid;
				var contains = tasksOrder.Tasks.Contains(guid);
				if (!child.IsDeleted)
				{
					if (!contains)
						tasksOrder.Tasks.Add(guid);
				}
				else
				{
					if (contains)
						tasksOrder.Tasks.Remove(child.SystemFields.Guid);
				}
			}
			// A nested access may already have built the dictionary while children were
			// enumerated.
			if (this._tasksDicitionary != null) return;
			//Initialize dictionary
			this._tasksDicitionary = new SortedDictionary<Guid, int>();
			for (int i = 0; i < tasksOrder.Tasks.Count; i++)
			{
				var child = Task.Children.FirstOrDefault(item => item.SystemFields.Guid == tasksOrder.Tasks[i]);
				// Only task children get positions, numbered 1.. in stored order.
				if (child != null && child is BaseTaskObject)
					this._tasksDicitionary.Add(tasksOrder.Tasks[i], this._tasksDicitionary.Count + 1);
			}
		}
		protected override object GetServerValue()
		{
			ProjectTasksOrder projectMix = new ProjectTasksOrder();
			projectMix.Tasks = TasksDicitionary.Keys.ToList();
			// The keys are sorted by position, because the dictionary itself is ordered by GUID.
			projectMix.Tasks.Sort(new DictionaryComparer(this._tasksDicitionary));
			//Adding new tasks
			if (this.Task != null)
			{
				// Children without a position are still saved, after the ordered ones.
				foreach (ReferenceObject child in Task.Children)
				{
					if (child != null && !projectMix.Tasks.Contains(child.SystemFields.Guid))
						projectMix.Tasks.Add(child.SystemFields.Guid);
				}
			}
			return XmlSerializerManager.Serialize<ProjectTasksOrder>(projectMix, Task?.Reference.Connection ?? Owner.Owner.Reference.Connection, true, true);
		}

		protected override void SetServerValue(object value)
		{
			_XMLValue = value.ToString();
			// The dictionary is rebuilt from the new XML on the next access.
			this._tasksDicitionary = null;
		}

		protected override object GetEmptyValue()
		{
			return null;
		}
	}
}
