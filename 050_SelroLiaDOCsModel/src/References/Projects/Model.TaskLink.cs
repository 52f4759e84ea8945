/*
 * Wraps a task-link reference object together with its child task. It reads and writes the link
 * type, delay and parent through the same field GUIDs as TaskLinkReferenceObject.Fields. The type
 * and delay setters go through BeginChanges and EndChanges. Two wrappers are equal when they wrap
 * the same link object for the same child.
 */
using System;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Внутренняя привязка задания к родительскому заданию
	/// </summary>
	public class TaskLinkObject
	{
		/// <summary>
		/// Справочный объект привязки, создавший текущий объект
		/// </summary>
		internal ReferenceObject LinkReferenceObject { get; set; }

		/// <summary>
		/// Справочный объект задания, связанный текущей привязкой
		/// </summary>
		public TaskObject ChildObject { get; protected set; }

		internal TaskLinkObject(ReferenceObject linkObject, TaskObject childObject)
		{
			LinkReferenceObject = linkObject;
			ChildObject = childObject;
		}

		/// <summary>
		/// Тип текущей привязки
		/// </summary>
		public TaskLinkType LinkType
		{
			get { return (TaskLinkType)LinkReferenceObject[Fields.LinkType].GetInt32(); }
			set
			{
				// When the object cannot be changed, the assignment is skipped silently.
				if (!BeginChanges())
					return;

				LinkReferenceObject[Fields.LinkType].Value = value;

				EndChanges();
			}
		}

		/// <summary>
		/// Родительский объект
		/// </summary>
		public BaseTaskObject ParentObject
		{
			get { return LinkReferenceObject.Links.ToOne[Fields.Parent].LinkedObject as BaseTaskObject; }
			// Unlike the type and delay setters, this sets the link without opening or closing
			// changes itself.
			set { LinkReferenceObject.Links.ToOne[Fields.Parent].SetLinkedObject(value); }
		}

		public void UpdateParentObject()
		{
			LinkReferenceObject.Links.ToOne[Fields.Parent].Reload();
		}

		/// <summary>
		/// Величина задержки
		/// </summary>
		public int Delay
		{
			get { return LinkReferenceObject[Fields.Delay].GetInt32(); }
			set
			{
				if (!BeginChanges())
					return;

				LinkReferenceObject[Fields.Delay].Value = value;

				EndChanges();
			}
		}

		protected bool BeginChanges()
		{
			// In desktop mode the object is checked out first if needed; false means it could not
			// be, and nothing is changed.
			if (LinkReferenceObject.Reference.ParameterGroup.SupportsDesktop && !LinkReferenceObject.IsCheckedOutByCurrentUser)
			{
				if (LinkReferenceObject.CanCheckOut)
					LinkReferenceObject.CheckOut();
				else
					return false;
			}

			LinkReferenceObject.BeginChanges(true);
			return true;
		}

		protected void EndChanges()
		{
			LinkReferenceObject.EndChanges();
		}

		#region Переопеределения методов класса object

		public override bool Equals(object obj)
		{
            var linkObject = obj as TaskLinkObject;
			if (linkObject == null)
				return false;
			return LinkReferenceObject == linkObject.LinkReferenceObject && ChildObject == linkObject.ChildObject;
		}

		public override int GetHashCode()
		{
			// Hashing only the wrapped object is consistent with Equals, since equal wrappers
			// share that object.
			return LinkReferenceObject.GetHashCode();
		}

		#endregion

		internal static class Fields
		{
			public static readonly Guid LinkType = new Guid("569506e1-83c7-4ce0-9166-217d8cb16745");
			public static readonly Guid Delay = new Guid("2347abbf-e56c-4401-b47a-dc2916cd1f98");
			public static readonly Guid Parent = new Guid("41dad261-a33b-4247-be76-fa9d656287d1");
		}
	}
}
