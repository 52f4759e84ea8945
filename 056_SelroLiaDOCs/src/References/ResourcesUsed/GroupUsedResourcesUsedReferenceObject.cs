/*
 * A resource usage record that belongs to a group identified by a GUID parameter and keeps its end
 * date and its place in the project's usage order in step with that group. Edits to the number,
 * end date, fix flag or (when fixed) index set a flag that OnSaving acts on: it re-syncs the end
 * date and asks the project to reorder usages. OnSave then refreshes the project element's
 * workload and clears the flags. Deleting a planned record can remove the whole group, and static
 * factories build new records with recalculation locked while fields are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.PlanningCategories;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	public class GroupUsedResourcesUsedReferenceObject : ResourcesUsedReferenceObject
	{
		/// <summary>
		/// _lockRecalc stops SynchronizeEndDate from re-entering itself; the other two flags are
		/// raised between edits and saves and are cleared in OnSave.
		/// </summary>
		private bool _lockRecalc, _groupUsedCompositionChanged, _correctResourceUsagesOrder;

		/// <summary>
		/// When true (the default), deleting a planned record deletes every usage of the same group
		/// once none of them is planned any more.
		/// </summary>
		internal bool DeleteOtherIfLastPlanDeleted { get; set; } = true;

		internal GroupUsedResourcesUsedReferenceObject(ResourcesUsedReference reference) : base(reference)
		{
		}

		public GuidParameter GroupUsed => (GuidParameter)this[FieldKeys.GroupUsed];

		protected override bool OnSaving()
		{
			if (!base.OnSaving())
				return false;

			// For a new record, the resource manager gets it added (if loaded and not a copy) only
			// for this reorder pass, and it is removed again by Id afterwards.
			if (_correctResourceUsagesOrder || IsAdded)
			{
				var resourceManager = Project?.ResourcesManager;
				if (!HasResourceManager || _resourcesManager != resourceManager)
				{
					if (resourceManager != null && resourceManager.IsLoaded && IsAdded && !IsCopy)
						resourceManager.AddRU(this, false);
				}
				SynchronizeEndDate();
				Project?.CorrectResourceUsagesOrder(this, false, true);

				if (IsAdded)
					resourceManager?.DeleteRU(Id, false);
			}

			return true;
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p == null)
				return;

			if (!_correctResourceUsagesOrder)
			{
				if (p.ParameterInfo.Guid == FieldKeys.Number ||
					p.ParameterInfo.Guid == FieldKeys.EndDate ||
					p.ParameterInfo.Guid == FieldKeys.FixNumber ||
					( p.ParameterInfo.Guid == FieldKeys.Index && FixNumber.GetBoolean() ))
				{
					// The order is only marked for correction when the number is fixed or the fix
					// flag itself changed; an end date edit with FixNumber false sets nothing.
					if (FixNumber.GetBoolean() || p.ParameterInfo.Guid == FieldKeys.FixNumber)
						_correctResourceUsagesOrder = true;
				}
			}
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);

			// Runs the workload refresh once per save and only when something relevant changed.
			if (isAdded || _groupUsedCompositionChanged || _correctResourceUsagesOrder)
			{
				_correctResourceUsagesOrder = false;
				UpdateProjectElementResourcesWorkLoad();
				_groupUsedCompositionChanged = false;
			}
		}

		protected override void OnDelete()
		{
			base.OnDelete();

			if (DeleteOtherIfLastPlanDeleted && Project != null && IsPlanned)
			{
				var all = Project.GetGroupUsedResourceUsages(GroupUsed.GetGuid());

				if (!all.Any(x => x is GroupUsedResourcesUsedReferenceObject && ((GroupUsedResourcesUsedReferenceObject)x).IsPlanned))
					all.ForEach(x => x.Delete());
			}

			// Reordering and the workload refresh run on every delete, whatever
			// DeleteOtherIfLastPlanDeleted holds.
			Project?.CorrectResourceUsagesOrder(this, true, false);
			UpdateProjectElementResourcesWorkLoad();
		}

		/// <summary>
		/// With FixNumber off, the work goes to UpdateFixedRuEndDate; otherwise the end date is
		/// recomputed from the group, but nothing happens while locked, without a project, when not
		/// planned, or when the project does not calculate time by resources.
		/// </summary>
		public void SynchronizeEndDate()
		{
			if (IsRecalcLocked)
				return;

			if (!FixNumber.GetBoolean())
			{
				UpdateFixedRuEndDate();
				return;
			}

			if (_lockRecalc || Project == null || !IsPlanned || (Project.Project != null && !Project.Project.CalcTimeByResources))
				return;

			_lockRecalc = true;

			try
			{
				// A zero number collapses the span, so the end date becomes the start date.
				if (Number.Value == 0)
				{
					_groupUsedCompositionChanged = true;
					this.Modify(x => EndDate.Value = StartDate.GetDateTime());
					_lockRecalc = false;
					return;
				}

				var all = Project.GetGroupUsedResourceUsages(GroupUsed.GetGuid());

				var start = StartDate.GetDateTime();
				var end = EndDate.GetDateTime();

				// A group with no non-expendable usage falls back to the project's span unless
				// this record already matches it.
				if (all.OfType<NonExpendableResourcesUsedReferenceObject>().ToArray().Length == 0)
				{
					if (!CheckGroupUsedDefaultDates())
					{
						start = Project.StartDate.GetDateTime();
						end = Project.EndDate.GetDateTime();
					}
				}
				else
				{
					// The resource manager derives the end from this record and its start; with no
					// manager the current end date is kept.
					end = ResourceManager?.CalcDatesByOrderedResourceUsage(new List<ResourcesUsedReferenceObject>() { this }, StartDate.GetDateTime(), true) ?? EndDate.GetDateTime();
				}

				if (start == StartDate.GetDateTime() && end == EndDate.GetDateTime())
				{
					_lockRecalc = false;
					return;
				}

				_groupUsedCompositionChanged = true;
				// Opens a change batch only if none is open yet, and closes only the batch it
				// opened itself.
				var changing = Changing;
				if (!changing)
					BeginChanges(true);

				EndDate.Value = end;

				if (!changing)
					if (Changing)
						EndChanges();
			}
			finally
			{
				// Clears the re-entry guard on every exit, including exceptions.
				_lockRecalc = false;
			}

			bool CheckGroupUsedDefaultDates()
			{
				return Project.StartDate.GetDateTime() == StartDate.GetDateTime() &&
					Project.EndDate.GetDateTime() == EndDate.GetDateTime();
			}
		}

		public override void SetGroupUsedGuid(Guid groupUsedGuid)
		{
			GroupUsed.Value = groupUsedGuid;
		}

		public override void CorrectStartEndTime(ParameterInfo parameterInfo)
		{
			if (ResourceManager == null || Project == null)
				return;

			// Work managers of the group's non-expendable usages; usages without one are skipped.
			var managers = Project
				.GetGroupUsedResourceUsages(GroupUsed.GetGuid())
				.OfType<NonExpendableResourcesUsedReferenceObject>()
				.Select(ResourceManager.GetWMByRU)
				.SkipNulls()
				.ToArray();

			if (managers.Length == 0)
				return;

			if (parameterInfo.Guid == FieldKeys.StartDate)
			{
				var value = StartDate.GetDateTime();
				// The start snaps to the earliest workday start among the managers, e.g. 8:00 and
				// 9:00 give 8:00; the end branch takes the latest workday end.
				var newStartTime = managers.Select(x => x.GetWorkDayStart(value)).Min();
				if (newStartTime != StartDate.Value)
				{
					StartDate.Value = newStartTime;
					return;
				}
			}
			else if (parameterInfo.Guid == FieldKeys.EndDate)
			{
				var value = EndDate.GetDateTime();
				var newEndTime = managers.Select(x => x.GetWorkDayEnd(value)).Max();
				if (newEndTime != EndDate.Value)
				{
					EndDate.Value = newEndTime;
				}
			}
		}

		[Obsolete("Use CreateNewResourcesUsedObject(.., PlanningCategory category)")]
		public static GroupUsedResourcesUsedReferenceObject CreateNewResourcesUsedObject(Reference reference,
			ReferenceObject project, string name, DateTime start, DateTime end, double value, bool isActual)
		{
			// Picks the system planning category from the isActual flag and the reference's
			// storage.
			var category = PlanningCategoriesHelper.GetSystemCategory(isActual, reference.Connection, reference.FindStorageInReference());
			return CreateNewResourcesUsedObject(reference, project, name, start, end, value, category);
		}

		public static GroupUsedResourcesUsedReferenceObject CreateNewResourcesUsedObject(Reference reference,
			ReferenceObject project, string name, DateTime start, DateTime end, double value,
			PlanningCategory category)
		{
			ClassObject groupUsedClass = reference.Classes.Find(ResourcesUsedTypes.Keys.GroupUsedResourcesUsedReference);
			GroupUsedResourcesUsedReferenceObject newObject =
				reference.CreateReferenceObject(groupUsedClass) as GroupUsedResourcesUsedReferenceObject ?? throw new Exception("newObject was not created");
			try
			{
				// Recalculation stays locked while fields are set and is released in finally even
				// on failure; FixNumber is set true so the record uses the fixed-number path.
				ResourcesUsedReference.LockRecalc();
				newObject.Name.Value = name;
				newObject.StartDate.Value = start;
				newObject.EndDate.Value = end;
				newObject.ProjectElementResLinks = project;
				newObject.Number.Value = value;
				newObject.FixNumber.Value = true;
				newObject.StoragePlanningCategory = category;
			}
			finally
			{
				ResourcesUsedReference.UnLockRecalc();
			}

			return newObject;
		}

		internal override bool IsSummaryValueRu(bool isPlannedRu)
		{
			// Counts toward a summary when its planned state matches the requested one.
			return IsPlanned == isPlannedRu;
		}
	}
}
