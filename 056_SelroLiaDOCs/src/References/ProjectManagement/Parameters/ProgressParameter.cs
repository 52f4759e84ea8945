/*
 * Computes a project element's progress according to the progress-setting method stored on the
 * element's project. GetValue asks GetProgressSetMetod which method applies. It then takes a
 * weighted average of clamped progress or resource values over the element's descendants or
 * children, rounded to two decimals, or falls back to the stored percent value for manual entry.
 * The same method decides IsReadOnly and whether the setter may write. HasChildrenProjectElements
 * decides the fallback to manual and the workload weighting, and it may load direct children on
 * demand.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using System;
    using System.Linq;
    using Model.Parameters;
    using Model.References;
    using Model.Structure;
    using Common;
    using Common.Extensions;
    using Common.Helpers;
    using SelroLia.DOCs.Resources.ProjectManagement;

    public class ProgressParameter : PercentParameter
    {
        public ProgressParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

		/// <summary>
		/// The parameter is editable only while the effective method is Manual; any calculated
		/// method makes it read-only whatever the base class says.
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				return base.IsReadOnly ||
				       GetProgressSetMetod() != ProgressSetMetods.Manual;
			}
		}

		public override double Value
		{
			// The getter always goes through GetValue, so a calculated method overrides the stored
			// value; the cast expects a boxed double from every branch.
			get { return ((double) GetValue()); }
			set { SetValueImpl(value); }
		}

		public override double GetDouble()
		{
			return Value;
		}

		protected override object GetValue()
		{
			var metod = GetProgressSetMetod();
			if (metod == ProgressSetMetods.ByNonExpendableResources)
				return GetProgressByNonExpendableResources();
			if (metod == ProgressSetMetods.ByChildrenProgressAndWorkload)
				return GetProgressByChildrenProgressAndWorkload();
			if (metod == ProgressSetMetods.ByChildrenProgressAndResources)
				return GetProgressByChildrenProgressAndResources();
			if (metod == ProgressSetMetods.ByChildrenProgressAndDuration)
				return GetProgressByChildrenProgressAndDuration();

			return base.GetValue();
		}

		private void SetValueImpl(double value)
		{
			// GetProgressSetMetod turns child-based methods into Manual for an element without
			// child project elements, so such an element accepts writes even when its project uses
			// a child-based method.
			if (GetProgressSetMetod() != ProgressSetMetods.Manual)
				throw new InvalidOperationException(
					string.Format(Messages.ParameterSetNotAvailable, ParameterInfo.Name));

			base.Value = value;
		}

		/// <summary>
		/// Returns null when the owner is not a ReferenceObjectParameters or its object is not a
		/// ProjectElement; every calculation then treats the element as absent.
		/// </summary>
		private ProjectElement GetProjectElemet()
		{
            var elem = this.Owner as ReferenceObjectParameters;
            if (elem != null)
                return elem.Object as ProjectElement;
            return null;
		}

		/// <summary>
		/// The numeric values must match the project's ProgressSetMethod parameter, because that
		/// value is cast straight to this enum.
		/// </summary>
		internal enum ProgressSetMetods
		{
			Manual = 0,
			ByNonExpendableResources = 1,
			ByChildrenProgressAndWorkload = 2,
			ByChildrenProgressAndResources = 3,
			ByChildrenProgressAndDuration = 4
		}

	    internal ProgressSetMetods GetProgressSetMetod()
	    {
	        var element = GetProjectElemet();
	        // The element stores no method of its own; without a project the method is always
	        // Manual.
	        var project = element?.Project;

	        if (project != null)
	        {
		        var metod = (ProgressSetMetods) project.ProgressSetMethod.Value;

		        // Child-based methods have nothing to average for an element with no child project
		        // elements, so it falls back to Manual and its own stored value is used.
		        if (metod == ProgressSetMetods.ByChildrenProgressAndWorkload ||
		            metod == ProgressSetMetods.ByChildrenProgressAndResources ||
		            metod == ProgressSetMetods.ByChildrenProgressAndDuration)
		        {
			        if (!HasChildrenProjectElements(element))
				        return ProgressSetMetods.Manual;
		        }

		        return metod;
	        }

	        // Высчитывание данного показателя имеет смысл только для проектов
	        return ProgressSetMetods.Manual;
	    }

		/// <summary>
		/// Sums the LocalValue of planned and actual summary resource workload over the elements
		/// returned by ProjectElement.GetDescendants.
		/// </summary>
		private double GetProgressByNonExpendableResources()
		{
			var element = GetProjectElemet();

			if (element == null)
				return 0;

	        // A completed element reports 1.0 without looking at its descendants; the other
	        // calculated methods do the same.
	        if (element.State == ProjectElementState.Completed)
		        return 1.0;

			var sumResources = 0.0;
			var sumActualResources = 0.0;

			foreach (var pr in ProjectElement.GetDescendants(element, false))
		    {
		        var plResources = pr.SummaryPlannedResourcesWorkLoad.LocalValue;
                var acResources = pr.SummaryActualResourcesWorkLoad.LocalValue;
			    // Negative values count as zero, and actual is capped at planned so overspending
			    // on one descendant cannot raise the total. Example: planned 10 with actual 4, and
			    // planned 5 with actual 8, give 4 + 5 = 9 of 15, so 0.6.
			    if (plResources < 0)
                    plResources = 0;
                if (acResources < 0)
		            acResources = 0;

                sumResources += plResources;
                sumActualResources += acResources > plResources ? plResources : acResources;
            }

			// With no planned resources the result is 0 instead of a division by zero.
			var result = Math.Round(sumResources > 0 ? sumActualResources / sumResources : 0, 2);

			return result;
		}

		private double GetProgressByChildrenProgressAndWorkload()
		{
			var element = GetProjectElemet();

			if (element == null)
				return 0;

		    if (element.State == ProjectElementState.Completed)
		        return 1.0;

		    var children = element.Children.OfType<ProjectElement>();

			double progress;
			var sumResources = 0.0;
			var sum = 0.0;
			var sumProgress = 0.0;//прогресс уже умноженый на ресурсы 
			double childResources;

			foreach (var child in children)
			{
				// A child without child project elements, by either check, is weighted by its own
				// Workload; otherwise its weight is its SummaryWorkLoad minus its own Workload.
				if (!HasChildrenProjectElements(child) || !child.Children.Any(ch => ch is ProjectElement))
				{
					/// Здесь надо взять объем работ задачи, потому-что он более точный. (Плановые ресурсы могут быть - а объема работ нет)
					childResources = child.Workload.Value;
				}
				else
				{
					childResources = child.SummaryWorkLoad.Value - child.Workload.Value;
				}

				sum = childResources;

				///Чтобы неиндереминированные задачи не влияли на прогресс, проекта.
				///Сделано, так как в парамет PlannedResourcesWorkLoadParameter получаем -1 если задача неиндетерминирована
				if (sum <= 0)
				{
					sum = 0;
				}

				progress = child.Progress.Value;

				if (progress < 0)
				{
					progress = 0;
				}
				///На случай если в BD появятся данные не соответствующие этому условию
				else if (progress > 1)
				{
					progress = 1;
				}

				sumResources += sum;
				sumProgress += sum * progress;
			}

			// Example: weight 8 at 0.5 and weight 2 at 1.0 give (4 + 2) / 10 = 0.6; a total weight
			// of 0 gives 0.
			progress = sumResources > 0 ? sumProgress/sumResources : 0;
			progress = Math.Round(progress, 2);
			return progress;
		}

		private double GetProgressByChildrenProgressAndDuration()
		{
		    var element = GetProjectElemet();

            if (element == null)
		        return 0;

		    if (element.State == ProjectElementState.Completed)
		        return 1.0;

		    var projectElements = element.Children.OfType<ProjectElement>().ToList();
		    // Unlike the other methods, this one weights the elements that
		    // HierarchyHelper.GetLeaves returns for the direct child project elements, keyed by
		    // SystemFields.Guid.
		    var allChildren = HierarchyHelper.GetLeaves(projectElements, x => x.SystemFields.Guid, x => x.Children.OfType<ProjectElement>());

            double duration;
		    double progress;
		    var sumDuration = 0.0;
		    var sumProgress = 0.0;
		    // The project's PlanInDays flag selects DurationInDays over Duration; without a
		    // project, Duration is used.
		    var isInDays = element.Project != null && element.Project.PlanInDays.Value;

		    foreach (var child in allChildren)
		    {
		        duration = isInDays ? child.DurationInDays.Value : child.Duration.Value;

                if (duration <= 0)
		            duration = 0;

		        progress = child.Progress.Value;

		        if (progress < 0)
		        {
		            progress = 0;
		        }
		        ///На случай если в BD данные не соответствуют этому условию
		        else if (progress > 1)
		        {
		            progress = 1;
		        }

		        sumDuration += duration;
		        sumProgress += duration * progress;
            }

		    // Example: durations 3 and 1 with progress 1 and 0 give 3 / 4 = 0.75; a total duration
		    // of 0 gives 0.
		    return Math.Round(sumDuration > 0 ? sumProgress / sumDuration : 0, 2);
		}

        private double GetProgressByChildrenProgressAndResources()
		{
			var element = GetProjectElemet();

			if (element == null)
				return 0;

		    if (element.State == ProjectElementState.Completed)
		        return 1.0;

		    var children = element.Children.OfType<ProjectElement>();

			double progress;
			var sumResources = 0.0;
			var sum = 0.0;
			var sumProgress = 0.0; // прогресс уже умноженный на ресурсы 

			foreach (var child in children)
			{
		        // Each direct child is weighted by the computed Value of its planned summary
		        // resources, not the LocalValue used by the non-expendable method. Example: 6 at
		        // 0.5 and 4 at 0 give 3 / 10 = 0.3.
		        sum = child.SummaryPlannedResourcesWorkLoad.Value;
				///Чтобы неиндереминированные задачи не влияли на прогресс, проекта.
				///Сделано, так как в парамет PlannedResourcesWorkLoadParameter получаем -1 если задача неиндетерминирована
				if (sum <= 0)
				{
					sum = 0;
				}

				progress = child.Progress.Value;

				if (progress < 0)
				{
					progress = 0;
				}
				///На случай если в BD появятся данные не соответствующие этому условию
				else if (progress > 1)
				{
					progress = 1;
				}

				sumResources += sum;
				sumProgress += sum * progress;
			}

			progress = sumResources > 0 ? sumProgress / sumResources : 0;
			progress = Math.Round(progress, 2);
			return progress;
		}

		/// <summary>
		/// Определяет, есть ли дочерние проектные объекты для объекта,
		/// учитывая настройку соответствующего глобального параметра (ссылка на не подгруженные дочерние объекты)
		/// </summary>
		private static bool HasChildrenProjectElements(ProjectElement projectElement)
		{
			var children = projectElement?.Children;
			// A null element, an element with null Children, or an unsaved element reports no
			// children.
			if (children == null || projectElement.IsNew)
				return false;

			var projectManagementReference = projectElement.Reference;
			var lightReferecneParameters = projectManagementReference.Connection.References.GlobalParameters;
			// Without global parameters, or with the omit-check option off, the element's
			// HasChildren flag decides.
			if (lightReferecneParameters == null ||
				!lightReferecneParameters.IsOmitHasChildrenCheckEnabled(false))
				return projectElement.HasChildren;

			// Otherwise only loaded children count, and when none are loaded yet the direct
			// children are loaded first, so this call can query the connection.
			if (children.State.OneOf(LoadState.PartLoaded, LoadState.Loaded))
			{
				return children.CountLoaded > 0;
			}

			projectManagementReference.RecursiveLoad(new [] { projectElement } , RelationLoadSettings.RecursiveLoadDirection.ToDirectChildren);
			return children.CountLoaded > 0;
		}
	}
}
