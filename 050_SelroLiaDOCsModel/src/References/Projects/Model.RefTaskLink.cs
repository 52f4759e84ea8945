/*
 * Reference of task-to-parent links. Its nested Factory builds the reference and its TaskLinkTypes
 * tree from a parameter group. Objects are made only for TaskLinkClassType classes; other classes
 * give null.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Описывает справочник 'Привязка задания к родителю'.
	/// </summary>
	public class TaskLinkReference : SpecialReference<TaskLinkReferenceObject>
	{
		#region

		private TaskLinkReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		#endregion

		#region Переопределенные методы

		protected override TaskLinkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is TaskLinkClassType)
				return new TaskLinkReferenceObject(this);
			return null;
		}

		#endregion

		#region Свойcтва

		public new TaskLinkTypes Classes
		{
			// The as-cast gives null rather than throwing when the tree is not a TaskLinkTypes.
			get { return base.Classes as TaskLinkTypes; }
		}

		internal class Factory : SpecialReferenceFactory<TaskLinkReference, TaskLinkTypes>
		{
			public override TaskLinkReference CreateReference(ParameterGroup masterGroup)
			{
				return new TaskLinkReference(masterGroup);
			}

			public override TaskLinkTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TaskLinkTypes(masterGroup);
			}
		}
		#endregion
	}
}
