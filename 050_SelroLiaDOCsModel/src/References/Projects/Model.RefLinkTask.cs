/*
 * Stores the link from a child task to its parent task: the child is the master object, the parent
 * is a to-one link, and the link type and delay are fields. Saving a changed link repositions the
 * child after its parent, and Check tests whether the current dates still satisfy the link.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Справочный объект привязки задания к родительскому заданию
	/// </summary>
	public class TaskLinkReferenceObject : SpecialReferenceObject<TaskLinkReference>
	{
		#region Конструкторы

		internal TaskLinkReferenceObject(TaskLinkReference reference) : base(reference)
		{
		}

		#endregion

		public static class Fields
		{
			public static readonly Guid LinkType = new Guid("569506e1-83c7-4ce0-9166-217d8cb16745");
			public static readonly Guid Delay = new Guid("2347abbf-e56c-4401-b47a-dc2916cd1f98");
			public static readonly Guid Parent = new Guid("41dad261-a33b-4247-be76-fa9d656287d1");
		}

		/// <summary>
		/// Тип привязки
		/// </summary>
		public TaskLinkType LinkType
		{
			get { return (TaskLinkType)this[Fields.LinkType].GetInt32(); }
			set { this[Fields.LinkType].Value = value; }
		}

		/// <summary>
		/// Родительское задание
		/// </summary>
		public TaskObject ParentTask
		{
			get { return Links.ToOne[Fields.Parent].LinkedObject as TaskObject; }
			set { Links.ToOne[Fields.Parent].SetLinkedObject(value); }
		}

		public void UpdateParentObject()
		{
			Links.ToOne[Fields.Parent].Reload();
		}

		/// <summary>
		/// Величина задержки
		/// </summary>
		public int Delay
		{
			get { return this[Fields.Delay].GetInt32(); }
			set { this[Fields.Delay].Value = value; }
		}

		public TaskObject ChildTask
		{
			get { return MasterObject as TaskObject; }
		}

		/// <summary>
		/// Runs after the base save, and only when the link changed, the child is being edited and
		/// a parent is set. If repositioning finds a cycle (TaskRecursiveException), the link to
		/// that parent is removed instead.
		/// </summary>
		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);

			var child = ChildTask;
			if (IsChanged && child != null && child.Changing && ParentTask != null)
			{
				try
				{
					child.UpdatePositionByTask(ParentTask);
				}
				catch (TaskRecursiveException)
				{
					child.RemoveLinkToParentObject(ParentTask);
				}
			}
		}

		/// <summary>
		/// Reloads the parent first so the test uses current data, and returns true when either
		/// task is missing or the type is not recognised. FinishToStart needs the child to start
		/// strictly after the parent's end plus the delay; StartToFinish compares against the
		/// child's end plus one day.
		/// </summary>
		public virtual bool Check()
		{
			UpdateParentObject();
			if (ParentTask == null || ChildTask == null)
				return true;

			switch (LinkType)
			{
				case TaskLinkType.FinishToStart:
					return ParentTask.CalcSummTime(ParentTask.EndTime, Delay) < ChildTask.StartTime;
				case TaskLinkType.FinishToFinish:
					return ParentTask.CalcSummTime(ParentTask.EndTime, Delay) <= ChildTask.EndTime;
				case TaskLinkType.StartToStart:
					return ParentTask.CalcSummTime(ParentTask.StartTime, Delay) <= ChildTask.StartTime;
				case TaskLinkType.StartToFinish:
					return ParentTask.CalcSummTime(ParentTask.StartTime, Delay) <= ChildTask.EndTime.AddDays(1);
				default:
					return true;
			}
		}
	}
}
