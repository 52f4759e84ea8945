/*
 * Class tree for task-link types; it builds a TaskLinkClassType for every class GUID it is asked
 * for, ignoring the GUID itself.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Классификация типов связей заданий
	/// </summary>
	public class TaskLinkTypes : SpecialClassTree<TaskLinkClassType>
	{
		#region Конструкторы

		internal TaskLinkTypes(ParameterGroup group) : base(group)
		{
		}

		#endregion

		protected override TaskLinkClassType CreateClassObject(Guid classGuid)
		{
			return new TaskLinkClassType(this);
		}
	}
}
