namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Объекта классификатора типов связей заданий
	/// </summary>
	public class TaskLinkClassType : Classes.ClassObject
	{
		#region Конструкторы

		internal TaskLinkClassType(TaskLinkTypes owner) : base(owner)
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Классификация к которой принадлежит объект
		/// </summary>
		public new TaskLinkTypes Classes
		{
			get { return (TaskLinkTypes)base.Classes; }
		}

		#endregion
	}
}
