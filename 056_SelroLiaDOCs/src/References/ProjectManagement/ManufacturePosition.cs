/*
 * Links a project task to a manufacture position and turns the position's route into a schedule
 * duration and resource records. CalculateDuration adds each route node's duration for the order
 * count plus the transfer time between consecutive nodes' production units.
 * AddPositionRouteResources walks the same route, moving a start date forward by transfers and
 * node durations, and copies each node's resources at that date. AddPositionResources copies
 * product-item resources over the whole task period instead. With no linked position, no routes,
 * or an order count below 1, the stored Duration is used and no resources are added.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Scheme;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.References.ManufacturePositions;
using SelroLia.DOCs.Model.Scheduling;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.ManufactureRoute;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Parameters.Simple;
using SelroLia.DOCs.References.PlanningCategories;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class ManufacturePosition : Task
	{
		internal ManufacturePosition(ProjectManagementReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// The methods below truncate this to int. For example, 2.7 becomes 2 and 0.5 becomes 0,
		/// which takes the fallback path.
		/// </summary>
		public SelroLia.DOCs.Model.Parameters.DoubleParameter OrderCount { get { return (SelroLia.DOCs.Model.Parameters.DoubleParameter)this[ProjectManagementReferenceObject.FieldKeys.OrderCount]; } }

		public SelroLia.DOCs.Model.Parameters.DoubleParameter SpecificationCount { get { return (SelroLia.DOCs.Model.Parameters.DoubleParameter)this[ProjectManagementReferenceObject.FieldKeys.SpecificationCount]; } }

		/// <summary>
		/// Null when there is no linked object or the linked object is not a
		/// ManufacturePositionObject.
		/// </summary>
		public ManufacturePositionObject PositionObject { get { return this.LinkedObject as ManufacturePositionObject; } }

		internal TimeSpan CalculateDuration(UnitsDistances distances)
		{
			ManufacturePositionObject position = this.PositionObject;
			if (position == null || !position.Routes.Any())
				return TimeSpan.FromTicks(this.Duration.Value);

			int positionCount = (int)this.OrderCount.Value;
			if (positionCount < 1)
				return TimeSpan.FromTicks(this.Duration.Value);

			bool isFirstNode = true;
			ProductionUnit previousNodeUnit = null;
			TimeSpan duration = new TimeSpan();
			// Only RouteNodeObject entries count. If Routes holds none, the loop never runs and
			// the result is zero rather than the stored Duration.
			foreach (var routeNode in position.Routes.OfType<RouteNodeObject>())
			{
				// A department that is not a ProductionUnit gives null here, and that null is
				// passed to GetDistance.
				var nodeProductionUnit = routeNode.Department as ProductionUnit;
				duration = duration + routeNode.CalculateDuration(positionCount);
				// No transfer comes before the first node. For nodes A, B and C the total is
				// d(A)+d(B)+d(C)+dist(A,B)+dist(B,C).
				if (isFirstNode)
				{
					isFirstNode = false;
				}
				else
				{
					TimeSpan durationBetweenUnits = distances.GetDistance(previousNodeUnit, nodeProductionUnit);
					duration = duration + durationBetweenUnits;
				}
				previousNodeUnit = nodeProductionUnit;
			}
			return duration;
		}

		internal void AddPositionRouteResources(UnitsDistances distances, ResourcesManager resourcesManager)
		{
			ManufacturePositionObject position = this.PositionObject;
			if (position == null || !position.Routes.Any())
				return;

			int positionCount = (int)this.OrderCount.Value;
			if (positionCount < 1)
				return;

			using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
			{
				// Получить узлы маршрута
				bool isCurrentNodeFirst = true;
				ProductionUnit previousNodeUnit = null;
				// A cursor that starts at the task start and moves forward node by node, so each
				// node's resources begin where the previous node and its transfer end.
				DateTime startDate = this.StartDate.Value;
				// Stays zero for the first node, then is reassigned for each later node.
				TimeSpan distanceBetweenUnits = TimeSpan.Zero;
				foreach (var routeNode in position.Routes.OfType<RouteNodeObject>())
				{
					// Посчитать длительность для перехода в новое производственное подразделение
					ProductionUnit currentNodeUnit = routeNode.Department as ProductionUnit;
					if (isCurrentNodeFirst)
						isCurrentNodeFirst = false;
					else
						distanceBetweenUnits = distances.GetDistance(previousNodeUnit, currentNodeUnit);
					if (distanceBetweenUnits.Ticks > 0)
						startDate = WorkTimeManager.CalcTaskEndTime(startDate, distanceBetweenUnits);

					// Скопировать ресурсы для каждого узла маршрута и сохраняем эти ресурсы
					var newUsedResources = routeNode.CopyResources(positionCount, startDate, this.WorkTimeManager);
					foreach (var newResource in newUsedResources)
					{
						saveSet.Add(newResource);
						// Ties each new resource to this task.
						newResource.ProjectElementResLinks = this;

						// Просчитать изделия в хранилище
						var linkedResource = newResource as NonExpendableResourcesUsedReferenceObject;
						if (linkedResource != null)
						{
							// The manager is set before Recalc so that the storage recalculation
							// can use it.
							linkedResource.SetResourcesManager(resourcesManager);
							linkedResource.Recalc(true, true);
						}
					}

					// Посчитать начальную дату для следующего узла маршрута
					var nodeDuration = routeNode.CalculateDuration(positionCount);
					if (nodeDuration.Ticks > 0)
						startDate = WorkTimeManager.CalcTaskEndTime(startDate, nodeDuration);
					previousNodeUnit = currentNodeUnit;
				}

				// All copies collected across every node are committed together in one call after
				// the loop.
				saveSet.EndChanges();
			}
		}

		/// <summary>
		/// Copies the position's product-item resources over the whole task period. Expendable
		/// quantities scale with the order count; non-expendable ones get the total route workload
		/// in hours, and other resource classes get 0.
		/// </summary>
		internal void AddPositionResources(ResourcesManager resourcesManager)
		{
			ManufacturePositionObject position = this.PositionObject;
			if (position == null || !position.Routes.Any())
				return;

			int positionCount = (int)this.OrderCount.Value;
			if (positionCount < 1)
				return;

			// Total workload hours across route nodes. For example, nodes of 1.5 h and 2.5 h give
			// 4.0, which each non-expendable copy receives as its Number.
			double positionDuration = position.Routes.OfType<RouteNodeObject>().Sum(rn => rn.CalculateWorkload(positionCount).TotalHours);

			using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
			{
				foreach (var placementResource in position.ProductItemResources)
				{
					// Resource classes that are neither expendable nor non-expendable keep 0.
					double number = 0;

					if (placementResource.Class.IsExpendableResourcesUsedReference)
						number = placementResource.Number.Value * positionCount;
					else if (placementResource.Class.IsNonExpendableResourcesUsedReference)
						number = positionDuration;

					var copy = placementResource.CreateCopy() as ResourcesUsedReferenceObject;
					saveSet.Add(copy);

					copy.StartDate.Value = StartDate.Value;
					copy.EndDate.Value = EndDate.Value;
					// The plan category is looked up again for each resource, from the manager's
					// connection and storage.
					copy.StoragePlanningCategory = PlanningCategoriesHelper.GetPlanCategory(resourcesManager.Connection, resourcesManager.Storage);
					copy.Number.Value = number;

					copy.ProjectElementResLinks = this;

					// Просчитать изделия в хранилище
					var linkedResource = copy as NonExpendableResourcesUsedReferenceObject;
					if (linkedResource != null)
					{
						linkedResource.SetResourcesManager(resourcesManager);
						linkedResource.Recalc(true, true);
					}
				}
				// Commits every copied resource in a single save.
				saveSet.EndChanges();
			}
		}
	}
}
