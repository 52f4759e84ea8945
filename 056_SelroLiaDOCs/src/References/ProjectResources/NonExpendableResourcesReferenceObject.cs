namespace SelroLia.DOCs.References.ProjectResources
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Model;
	using Model.References;

	using WorkTime;

	/// <summary>
	/// Объект справочника «Ресурсы проекта» класса «Не оборотный ресурс».
	/// </summary>
	public class NonExpendableResourcesReferenceObject : ProjectResourcesReferenceObject
	{
		/// <summary>
		/// Объект справочника «Ресурсы проекта» класса «Не оборотный ресурс».
		/// </summary>
		/// <param name="reference">Ссылка на справочник</param>
		internal NonExpendableResourcesReferenceObject(ProjectResourcesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// One lock guards all three lazy lists; IsGroup is not guarded by it.
		/// </summary>
		private readonly object _lock = new object();
		private bool _isGroupEvaluatedFlag;
		private bool _isGroup;

		private List<NonExpendableResourcesReferenceObject> _resourceChildren;
		private List<NonExpendableResourcesReferenceObject> _allResourceChildren;
		private List<NonExpendableResourcesReferenceObject> _resourceGroups;

		/// <summary>
		/// Признак группы (содержит ресурсы)
		/// </summary>
		public bool IsGroup
		{
			get
			{
				if (!this._isGroupEvaluatedFlag)
				{
					// Computed once and cached, so children added later do not change IsGroup for
					// this instance.
					this._isGroup = this.HasChildren;
					this._isGroupEvaluatedFlag = true;
				}

				return this._isGroup;
			}
		}

		/// <summary>
		/// Ресурсы, входящие непосредственно в данную группу.
		/// </summary>
		public List<NonExpendableResourcesReferenceObject> ResourceChildren
		{
			get
			{
				lock (this._lock)
				{
					// The lists are cached on first access and never refreshed, so later changes
					// to the hierarchy are not reflected here.
					return this._resourceChildren ?? (this._resourceChildren = this.GetChildren());
				}
			}
		}

		/// <summary>
		/// Все ресурсы, входящие в данную группу рекурсивно.
		/// </summary>
		public List<NonExpendableResourcesReferenceObject> AllResourceChildren
		{
			get
			{
				lock (this._lock)
				{
					return this._allResourceChildren ?? (this._allResourceChildren = this.GetAllResourceChildren().OfType<NonExpendableResourcesReferenceObject>().ToList());
				}
			}
		}

		/// <summary>
		/// Группы, в которые входит данный ресурс.
		/// </summary>
		public List<NonExpendableResourcesReferenceObject> ResourceGroups
		{
			get
			{
				lock (this._lock)
				{
					return this._resourceGroups ?? (this._resourceGroups = this.GetGroups());
				}
			}
		}


		/// <summary>
		/// Расчёт рабочего времени ресурса в часах
		/// </summary>
		/// <param name="startDate">Начало работы ресурса</param>
		/// <param name="endDate">Окончание работы ресурса</param>
		/// <param name="changeCollection">Коллекция исключений общего календаря</param>
		internal double CalcWorkTime(DateTime startDate, DateTime endDate, IWorkTimeChangeCollection changeCollection = null)
		{
			// A group's work time is the sum of its direct children's work time, each child
			// summing its own children in turn. A group with no resource children falls through to
			// the calendar calculation, as a single resource does.
			if (this.IsGroup && this.ResourceChildren.Any())
			{
				return this.ResourceChildren.Select(r => r.CalcWorkTime(startDate, endDate, changeCollection))
					.Sum();
			}

			// The same calendar calculation is used for every leaf resource, so the resource's own
			// calendar does not enter into it.
			return WorkTimeManager.CalcTaskDuration(startDate, endDate, changeCollection).TotalHours;

		}

		/// <summary>
		/// Является ли ресурс дочерним к данному.
		/// </summary>
		/// <param name="resource">Ресурс</param>
		internal bool IsChild(NonExpendableResourcesReferenceObject resource)
		{
			// Matches by Id across all descendants, not only direct children; null is never a
			// child.
			return resource != null 
				&& this.AllResourceChildren.FirstOrDefault(r => r.SystemFields.Id == resource.SystemFields.Id) != null;
		}

		public bool IsChild(ReferenceObject resource)
		{
			return this.IsChild(resource as NonExpendableResourcesReferenceObject);
		}


		/// <summary>
		/// Получить дочерние ресурсы.
		/// </summary>
		private List<NonExpendableResourcesReferenceObject> GetChildren()
		{
			if (this.Children == null)
			{
				return new List<NonExpendableResourcesReferenceObject>();
			}

			return this.Children.OfType<NonExpendableResourcesReferenceObject>().ToList();
		}

		private List<NonExpendableResourcesReferenceObject> GetGroups()
		{
			if (this.Parents == null)
			{
				return new List<NonExpendableResourcesReferenceObject>();
			}

			return this.Parents.OfType<NonExpendableResourcesReferenceObject>().ToList();
		}

		private List<ProjectResourcesReferenceObject> GetAllResourceChildren()
		{
			if (this.Children == null)
			{
				return new List<ProjectResourcesReferenceObject>();
			}

			// Descendants at every depth are loaded, and only ProjectResources objects are kept.
			return this.Children.RecursiveLoad().OfType<ProjectResourcesReferenceObject>().ToList();
		}

		/// <summary>
		/// Получить актуальную группу для запрошенного периода.
		/// </summary>
		/// <param name="start">Начало запрошенного периода.</param>
		/// <param name="end">Окончание запрошенного периода.</param>
		public ProjectResourcesReferenceObject GetActualGroup(DateTime start, DateTime end)
		{
			return this.GetActualGroups(start, end).FirstOrDefault();
		}

		/// <summary>
		/// Получает актуальные группы для запрошенного периода.
		/// </summary>
		/// <param name="start">Начало запрошенного периода.</param>
		/// <param name="end">Окончание запрошенного периода.</param>
		public List<ProjectResourcesReferenceObject> GetActualGroups(DateTime start, DateTime end)
		{
			var resourceGroups = new List<ProjectResourcesReferenceObject>();
			foreach (var link in this.Parents.GetHierarchyLinks().OfType<ProjectResourcesHierarchyLink>())
			{
				// A link is current when its date range overlaps [start, end], with an empty date
				// counting as unbounded on that side; e.g. a link dated 1-10 and a query for 5-20
				// overlap. A link whose start equals its end is always included, whatever period
				// is asked for.
				if ((link.StartDate.IsEmpty || link.StartDate <= end) &&
					(link.EndDate.IsEmpty || link.EndDate >= start) ||
					link.StartDate.Value == link.EndDate.Value)
				{
					// The groups are returned in link order, and GetActualGroup takes the first of
					// them.
					resourceGroups.Add(link.ParentObject);
				}
			}

			return resourceGroups;
		}
	}
}
