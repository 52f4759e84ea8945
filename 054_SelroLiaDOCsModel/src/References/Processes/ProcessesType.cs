using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Описывает тип объекта дерева классов справочника "Бизнес-процессы".
	/// </summary>
	public class ProcessesType : ClassObject
	{
		#region Конструкторы

		/// <summary>
		/// Only the owning class tree creates these objects, so every instance belongs to a
		/// ProcessesTypes collection.
		/// </summary>
		internal ProcessesType(ProcessesTypes owner)
			: base(owner)
		{
		}

		#endregion // Конструкторы

		#region Свойства

		/// <summary>
		/// Описывает иерархию классов справочника "Бизнес-процессы".
		/// </summary>
		public new ProcessesTypes Classes
		{
			// The cast holds because the constructor accepts only a ProcessesTypes owner.
			get { return (ProcessesTypes)base.Classes; }
		}

		/// <summary>
		/// Описывает класс объекта "Процесс".
		/// </summary>
		public bool IsProcess
		{
			// True for the "Process" class and for any class that inherits from it, not only for
			// an exact match.
			get { return IsInherit(ProcessesClasses.Process); }
		}

		/// <summary>
		/// Описывает класс объекта "Рабочий поток".
		/// </summary>
		public bool IsWorkflow
		{
			get { return IsInherit(ProcessesClasses.Workflow); }
		}

		#endregion // Свойства
	}
}
