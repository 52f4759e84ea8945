/*
 * Keeps a thread-shared cache of which control points belong to which project elements, either as
 * children or through the linked-control-points relation, and raises ControlPointsChanged when
 * cached entries are dropped. Reads go through GetAllControlPointsDatas, which fills the cache for
 * the requested element and then answers from the map. The reference's change events trigger
 * RemoveFromCache, which drops every element related to the changed one, so the next read rebuilds
 * those entries. The map, the cached set and the linked-pair set are guarded by one lock, but
 * database loading and queries run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class ControlPointManager
	{
		/// <summary>
		/// One relation from the cache; IsLinked is true when the pair came from the
		/// linked-control-points relation rather than from the parent-child relation.
		/// </summary>
		public class ControlPointInfo
		{
			public readonly ControlPointReferenceObject ControlPoint;
			public readonly ProjectElement ProjectElement;
			public readonly bool IsLinked;

			public ControlPointInfo(ControlPointReferenceObject controlPoint, ProjectElement projectElement, bool isLinked)
			{
				ControlPoint = controlPoint;
				ProjectElement = projectElement;
				IsLinked = isLinked;
			}
		}

		public event System.Action<ProjectElement[]> ControlPointsChanged;

		private readonly ProjectManagementReference _reference;
		/// <summary>
		/// Control point on one side and owning or linking element on the other, so lookups work in
		/// both directions.
		/// </summary>
		private readonly TwoDirectionMultiMap<ControlPointReferenceObject, ProjectElement> _map = new TwoDirectionMultiMap<ControlPointReferenceObject, ProjectElement>();
		/// <summary>
		/// Elements whose relations are already loaded; membership is what makes AddToCache skip
		/// them.
		/// </summary>
		private readonly HashSet<ProjectElement> _cachedItems = new HashSet<ProjectElement>();
		/// <summary>
		/// Subset of the map's pairs that came from the link relation; removing a pair from the map
		/// must also remove it here.
		/// </summary>
		private readonly HashSet<System.Tuple<ControlPointReferenceObject, ProjectElement>> _linked = new HashSet<System.Tuple<ControlPointReferenceObject, ProjectElement>>();
		private readonly object _locker = new object();

		public ControlPointManager(ProjectManagementReference reference)
		{
			_reference = reference;
			_reference.ProjectElementChanged += _reference_ProjectElementChanged;
			_reference.ProjectElementLinkChanged += _reference_ProjectElementLinkChanged;
		}

		private void _reference_ProjectElementLinkChanged(ProjectElementLinkChangedArgs obj)
		{
			// Only changes to the linked-control-points relation matter; the element and both ends
			// of the change are invalidated, and nulls are dropped later by RemoveFromCache.
			if (obj.Link.LinkGroup.Guid == ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints)
			{
				ProjectElement[] elements = new ProjectElement[] { obj.ProjectElement, obj.AddedObject as ProjectElement, obj.RemovedObject as ProjectElement }.ToArray();
				RemoveFromCache(elements);
			}
		}

		private void _reference_ProjectElementChanged(ProjectElementChangedArgs obj)
		{
			// Changes to non-control-points are ignored.
			if (!obj.ProjectElement.Class.IsControlPoint)
				return;

			bool rebuild = obj.IsAdded || obj.IsDeleted;
			// A modified control point needs a rebuild only if its parent moved. The cached
			// non-linked entry gives the old parent. For example, if the cache holds parent A and
			// the element now has parent B, the guids differ and a rebuild runs. Removing the
			// control point also invalidates A through its cached data, while B is passed
			// explicitly.
			if (!rebuild && obj.IsModified)
			{
				ProjectElement parent = GetAllControlPointsDatasFromCache(obj.ProjectElement)
										.FirstOrDefault(x => !x.IsLinked)?.ProjectElement;
				if (parent != null)
					rebuild |= obj.ProjectElement.Parent == null || obj.ProjectElement.Parent.SystemFields.Guid != parent.SystemFields.Guid;
				else if (obj.ProjectElement.Parent != null)
					rebuild = true;
			}

			if (rebuild)
				RemoveFromCache(obj.ProjectElement, obj.ProjectElement.Parent);
		}

		/// <summary>
		/// Loads the relations on demand, so the first call may query storage; later calls read
		/// only the cache.
		/// </summary>
		public ControlPointInfo[] GetAllControlPointsDatas(ProjectElement projectElement)
		{
			AddToCache(projectElement);
			return GetAllControlPointsDatasFromCache(projectElement);
		}

		private ControlPointInfo[] GetAllControlPointsDatasFromCache(ProjectElement projectElement)
		{
			lock (_locker)
			{
				// For a control point, returns one entry per element it belongs to. For any other
				// element, returns one entry per control point attached to it.
				if (projectElement is ControlPointReferenceObject controlPoint)
					return GetAllProjectElements(controlPoint)
						  .Select(x => new ControlPointInfo(controlPoint, x, _linked.Contains(Tuple.Create(controlPoint, x))))
						  .ToArray();

				return _map.GetByT2Values(projectElement)
						  .Select(x => new ControlPointInfo(x, projectElement, _linked.Contains(Tuple.Create(x, projectElement))))
						  .ToArray();
			}
		}

		public void RemoveFromCache(params ProjectElement[] projectElements)
		{
			projectElements = projectElements.SkipNulls().ToArray();
			// Each removal returns every element it touched, so the event reports all affected
			// elements once.
			projectElements = projectElements.SelectMany(RemoveFromCacheSingle).Distinct().ToArray();
			OnControlPointsChanged(projectElements);
		}

		private ProjectElement[] RemoveFromCacheSingle(ProjectElement projectElement)
		{
			ControlPointInfo[] data = GetAllControlPointsDatasFromCache(projectElement);
			// Includes the element itself even when it has no cached relations, so its cached flag
			// is still cleared.
			ProjectElement[] elements = data.SelectMany(x => new[] { x.ProjectElement, x.ControlPoint }).Concat(projectElement).Distinct(x => x.SystemFields.Guid).ToArray();
			lock (_locker)
			{
				elements.ForEach(x => { _cachedItems.Remove(x); });
				data.ForEach(x => _map.Remove(x.ControlPoint, x.ProjectElement));
				data.Where(x => x.IsLinked).ForEach(x => _linked.Remove(Tuple.Create(x.ControlPoint, x.ProjectElement)));
			}
			return elements;
		}

		/// <summary>
		/// Loads relations for a batch of control points with a single storage query, rather than
		/// one query per control point.
		/// </summary>
		private void AddControlPointsToCache(params ControlPointReferenceObject[] controlPoints)
		{
			lock (_locker)
			{
				controlPoints = controlPoints.Where(x => !_cachedItems.Contains(x)).ToArray();
			}
			if (controlPoints.Length == 0)
				return;

			controlPoints = controlPoints.Distinct(x => x.SystemFields.Guid).ToArray();

			List<ProjectElement> parents = new List<ProjectElement>();
			parents.AddRange(controlPoints.Select(x => x.Parent));
			// Elements already mapped to these control points are added to the parent list, so the
			// query below can exclude them.
			parents.AddRange(controlPoints.SelectMany(GetAllProjectElements));
			List<ProjectElement> parentsDistinct = parents.Distinct(x => x.SystemFields.Id).ToList();

			var parentsFilter = new Filter(_reference.ParameterGroup);
			Guid[] parentsIdList = parentsDistinct.Select(x => x.SystemFields.Guid).ToArray();
			// The query finds elements that are not already known and are not control points,
			// which link to any of the given control points through the linked-control-points
			// relation.
			parentsFilter.Terms.AddTerm(_reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Guid), ComparisonOperator.IsNotOneOf, parentsIdList);
			parentsFilter.Terms.AddTerm(_reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.IsNotInheritFrom, _reference.Classes.ControlPoint);
			var path = new ReferencePath(_reference.ParameterGroup);
			var groupItem = _reference.ParameterGroup.OneToManyLinks.Find(ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints);
			path.AddGroup(groupItem);
			var parameter = _reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Guid);
			path.AddParameter(parameter);
			ReferenceObjectTerm term = new ReferenceObjectTerm
			{
				Path = path,
				Operator = ComparisonOperator.IsOneOf
			};
			Guid[] cpGuidList = controlPoints.Select(x => x.SystemFields.Guid).ToArray();
			term.Value = cpGuidList;
			parentsFilter.Terms.Add(term);
			
			var linkedParents = _reference.Find(parentsFilter, null).OfType<ProjectElement>().ToArray();

			// Each found element is cached through AddToCache, which loads its child and linked
			// control points into the map.
			parentsDistinct
				.Concat(linkedParents)
				.Distinct(x => x.SystemFields.Id)
				.ToList()
				.ForEach(AddToCache);

			// The control points are marked cached only after their related elements are loaded.
			lock (_locker)
				_cachedItems.AddRange(controlPoints);
		}

		private void AddToCache(ProjectElement projectElement)
		{
			bool wasAdded;
			// The lock is held only for the check, so two threads may load the same element.
			// TryAdd and the sets keep duplicate results from being stored twice.
			lock (_locker)
				wasAdded = _cachedItems.Contains(projectElement);
			if (wasAdded)
				return;

			if (projectElement is ControlPointReferenceObject controlPoint)
			{
				AddControlPointsToCache(controlPoint);
				return;
			}

			if (projectElement.Children.State != LoadState.Loaded)
				projectElement.Children.Load();

			var childCpr = projectElement.Children.OfType<ControlPointReferenceObject>();

			var linkedCpr = projectElement.GetStorageLinkedObjects<ControlPointReferenceObject>(ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints).ToArray();

			var cpr = childCpr.Concat(linkedCpr).ToArray();

			lock (_locker)
			{
				cpr.ForEach(x => _map.TryAdd(x, projectElement));
				_cachedItems.Add(projectElement);
				_linked.AddRange(linkedCpr.Select(x => Tuple.Create(x, projectElement)));
			}
		}

		private ProjectElement[] GetAllProjectElements(ControlPointReferenceObject controlPoint)
		{
			lock (_locker)
			{
				return _map.GetByT1Values(controlPoint).ToArray();
			}
		}

		internal void Clear()
		{
			lock (_locker)
			{
				_map.Clear();
				_cachedItems.Clear();
				_linked.Clear();
			}
		}

		/// <summary>
		/// Non-control-points are cached one by one. Control points are then cached together, so
		/// they share one query.
		/// </summary>
		public void FillCache(IEnumerable<ProjectElement> pe)
		{
			var projectElements = pe.ToArray();

			projectElements
				.Where(x => !x.Class.IsControlPoint)
				.ForEach(AddToCache);
			AddControlPointsToCache(projectElements.OfType<ControlPointReferenceObject>().ToArray());
		}

		private void OnControlPointsChanged(ProjectElement[] obj)
		{
			ControlPointsChanged?.Invoke(obj);
		}
	}
}
