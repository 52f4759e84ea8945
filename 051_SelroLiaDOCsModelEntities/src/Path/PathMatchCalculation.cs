/*
 * Decides whether an entity satisfies a search condition given as a path of items that ends in a
 * comparison. Match picks a MatchCore overload by the concrete item type; each overload finds the
 * entities its step reaches (parents, children, links, master, remarks, applicability, products)
 * and then either recurses with the next item at index + 1 or, on the last item, applies the
 * operator. The arguments are the only state: the hierarchy entity is passed on only where a step
 * reaches an entity through a hierarchy link, and is null otherwise. A step returns true as soon
 * as any entity it reaches matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search.Path.Configuration;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path
{
	internal static class PathMatchCalculation
	{
		/// <summary>
		/// The first type test that succeeds decides the overload, so if one path item type derives
		/// from another, the test for the derived type has to stay above the test for its base.
		/// </summary>
		public static bool Match(Search.Path.PathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			if(item is Search.Path.ParameterPathItem parameterPathItem)
				return MatchCore(parameterPathItem, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.LinkPathItem linkPathItem)
				return MatchCore(linkPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.AllParentObjectsPathItem allParentObjectsPathItem)
				return MatchCore(allParentObjectsPathItem, index, entity, @operator, value);
			if(item is Search.Path.AllChildObjectsPathItem allChildObjectsPathItem)
				return MatchCore(allChildObjectsPathItem, index, entity, @operator, value);
			if(item is Search.Path.ChildObjectsPathItem childObjectsPathItem)
				return MatchCore(childObjectsPathItem, index, entity, @operator, value);
			if(item is Search.Path.ParentObjectPathItem parentObjectPathItem)
				return MatchCore(parentObjectPathItem, index, entity, @operator, value);
			if(item is Search.Path.HierarchyGroupPathItem hierarchyGroupPathItem)
				return MatchCore(hierarchyGroupPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.GroupPathItem groupPathItem)
				return MatchCore(groupPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.MasterObjectPathItem masterObjectPathItem)
				return MatchCore(masterObjectPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.ObjectRemarksPathItem objectRemarksPathItem)
				return MatchCore(objectRemarksPathItem, index, entity, @operator, value);
			if(item is Search.Path.ApplicabilityPathItem applicabilityPathItem)
				return MatchCore(applicabilityPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.StartProductPathItem startProductPathItem)
				return MatchCore(startProductPathItem, index, entity, hierarchyEntity, @operator, value);
			if(item is Search.Path.EndProductPathItem endProductPathItem)
				return MatchCore(endProductPathItem, index, entity, hierarchyEntity, @operator, value);
			// Configuration and load-option items never filter anything out; they are treated as
			// always matching.
			if(item is ConfigurationParameterPathItem || item is LoadOptionsRootObjectPathItem || item is LoadOptionsSortFieldPathItem || item is LoadOptionsParameterPathItem)
				return true;

			// Any other item type adds no condition of its own and hands the same entity on to the
			// next item.
			return MatchBaseCore(item, index, entity, hierarchyEntity, @operator, value);
		}

		private static bool MatchBaseCore(Search.Path.PathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// Passes the same entity on to the next item. A path that ends on such an item yields
			// false because nothing is compared; for example, with three items and index 2, 3 > 3
			// fails and false is returned.
			if(item.Path.Count > index + 1)
				return Match(item.Path[index + 1], index + 1, entity, hierarchyEntity, @operator, value);

			return false;
		}

		private static bool MatchCore(Search.Path.GroupPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// A one-to-many table group is expanded into its linked rows only when it is not the
			// first item; at index 0 it is passed through like a plain item.
			if(item.Group.IsTableOneToMany && index > 0)
				return MatchToManyRelation(item, index, entity, hierarchyEntity, @operator, value);

			return MatchBaseCore(item, index, entity, hierarchyEntity, @operator, value);
		}



		private static bool MatchCore(Search.Path.ObjectRemarksPathItem item, int index, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			// Remarks are reached indirectly: rows in the remark dependency reference whose
			// object-guid field equals this entity's Guid are loaded, and each row's link to its
			// remark is followed.
			var linkGuidGroup = item.Path.MasterGroup.Connection.ReferenceCatalog.Find(SelroLia.DOCs.Model.References.Remarks.RemarksReference.ReferenceId).Description;

			var guidParameter = linkGuidGroup.Parameters.Find(SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks.DependencyOfRemarkReferenceObject.FieldKeys.ReferenceObjectGuid);

			using (var termlinkGuidGroup = new Search.Filter(linkGuidGroup))
			{
				termlinkGuidGroup.Terms.AddTerm(guidParameter, Search.ComparisonOperator.Equal, entity.Guid);

				var options = EntityLoadSettings.Create(linkGuidGroup);
				// The link is added to the load settings, and its group id is kept so that each
				// loaded row's linked remark can be read below.
				var link = options.AddLink(References.Remarks.DependeciesOfRemarks.DependencyOfRemarkReferenceObject.RelationKeys.LinkToRemark);
				var objLinkId = link.LinkGroup.Id;

				var group = EntitySet.Find(options, termlinkGuidGroup);

				var list = new List<Entity>();

				// Rows without the link, or with a null remark, are skipped, so the list holds
				// only remarks that actually exist.
				foreach (var o in group.GetEntitiesCore())
				{
					if (o.TryGetLinkEntity(objLinkId, out var oEntity) && oEntity != null)
						list.Add(oEntity);
				}

				// The filter is disposed when the using block ends, and that includes the early
				// returns inside it.
				if (item.Path.Count > index + 1)
				{
					foreach (var projEntity in list)
					{
						if (Match(item.Path[index + 1], index + 1, projEntity, null, @operator, value))
							return true;
					}
				}
				else
				{
					// On the last item only IsNull and IsNotNull get an answer, tested against the
					// first remark or against null when there is none; every other operator falls
					// through to false.
					if (@operator == Search.ComparisonOperator.IsNull ||
						@operator == Search.ComparisonOperator.IsNotNull)
						return @operator.Compare(list.FirstOrDefault(), value);
				}
			}

			return false;

		}


		private static bool MatchCore(Search.Path.ApplicabilityPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// A null applicability result is treated like an empty one: there is nothing to
			// recurse into, and the null test compares against null.
			var applicability = PathCalculation.GetApplicability(entity, hierarchyEntity);
			if (item.Path.Count > index + 1)
			{
				if (applicability != null)
				{
					foreach (var obj in applicability)
					{
						if (Match(item.Path[index + 1], index + 1, obj, null, @operator, value))
							return true;
					}
				}
			}
			else
			{
				// Same end-of-path rule as for remarks: only the null operators are evaluated, and
				// anything else yields false.
				if (@operator == Search.ComparisonOperator.IsNull ||
					@operator == Search.ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(applicability != null ? applicability.FirstOrDefault() : null, value);
				}
			}
			return false;
		}

		private static bool MatchCore(Search.Path.StartProductPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// The start product reached from the entity is matched directly; no hierarchy link
			// goes with it.
			var startProduct = PathCalculation.GetStartProduct(entity);
			if (item.Path.Count > index + 1)
			{
				if (Match(item.Path[index + 1], index + 1, startProduct, null, @operator, value))
					return true;
			}
			else
			{
				// At the end of the path the start product itself is tested, and only IsNull or
				// IsNotNull can give a result.
				if (@operator == Search.ComparisonOperator.IsNull ||
					@operator == Search.ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(startProduct, value);
				}
			}
			return false;
		}

		private static bool MatchCore(Search.Path.EndProductPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// Handled exactly like the start product, but with the end product reached from the
			// entity.
			var endProduct = PathCalculation.GetEndProduct(entity);
			if(item.Path.Count > index + 1)
			{
				if(Match(item.Path[index + 1], index + 1, endProduct, null, @operator, value))
					return true;
			}
			else
			{
				if(@operator == Search.ComparisonOperator.IsNull ||
					@operator == Search.ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(endProduct, value);
				}
			}
			return false;
		}

		/// <summary>
		/// Links are read from the hierarchy link rather than the entity when the group's master is
		/// a hierarchy table. A missing or empty link set compares null with the value, so IsNull
		/// succeeds and most other operators presumably fail.
		/// </summary>
		private static bool MatchToManyRelation(Search.Path.GroupPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			BaseEntity link;

			if(!item.Group.MasterGroup.IsHierarchyTable)
				link = entity;
			else
				link = hierarchyEntity;

			if(!link.TryGetLinkEntities(item.Group.Id, out var linkedEntities))
			{
				return @operator.Compare(null, value);
			}
			if(linkedEntities.Count == 0)
			{
				return @operator.Compare(null, value);
			}

			// With more path left, success means any linked entity matches the rest of the path.
			if(item.Path.Count > index + 1)
			{
				var linkedIndex = index + 1;
				var linkedItem = item.Path[linkedIndex];

				foreach (var e in linkedEntities)
				{
					if(Match(linkedItem, linkedIndex, e, null, @operator, value))
						return true;
				}
			}
			else
			{
				if(@operator == Search.ComparisonOperator.IsNull ||
					@operator == Search.ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(linkedEntities.FirstOrDefault(), value);
				}
				// The current-user operators receive the whole linked collection at once. Every
				// other operator is tried on each linked entity in turn, and the first success
				// wins.
				if(@operator == Search.ComparisonOperator.IsCurrentUser ||
					@operator == Search.ComparisonOperator.IsNotCurrentUser)
				{
					if(@operator.Compare(linkedEntities, value))
						return true;
				}
				else
				{
					foreach (var e in linkedEntities)
					{
						if(@operator.Compare(e, value))
							return true;
					}
				}
			}
			return false;
		}

		private static bool MatchCore(Search.Path.AllChildObjectsPathItem item, int index, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			if(item.Path.Count > index + 1)
			{
				var nextIndex = index + 1;
				var nextItem = item.Path[nextIndex];

				// For a linear hierarchy the direct hierarchy links are tried first, then all
				// links. The HashSet of link guids stops a link already tried in the first loop
				// from being matched again in the second. Each child is passed together with its
				// hierarchy link so that hierarchy-table parameters can resolve.
				if(entity._table.HierarchyType == ReferenceHierarchyType.None)
				{
					var set = new HashSet<Guid>();
					foreach (var h in entity.Children.Hierarchy)
					{
						if(set.Add(h.Guid))
							if(Match(nextItem, nextIndex, h.Child, h, @operator, value))
								return true;
					}

					foreach (var h in entity.Children.GetAllHierarchy())
					{
						if(set.Add(h.Guid))
							if(Match(nextItem, nextIndex, h.Child, h, @operator, value))
								return true;
					}
				}
				else
				{
					// Other hierarchy types have no link records, so every descendant entity is
					// matched without a hierarchy entity.
					foreach (var e in entity.Children.GetAllEntities())
					{
						if(Match(nextItem, nextIndex, e, null, @operator, value))
							return true;
					}
				}
				return false;
			}
			else
			{
				// At the end of the path the null operators look only at the first direct child,
				// and compare it against null rather than against value.
				if(@operator == Search.ComparisonOperator.IsNull ||
					@operator == Search.ComparisonOperator.IsNotNull)
				{
					return @operator.Compare(entity.Children.FirstOrDefault(), null);
				}
				// IsCurrentUser checks the direct children first, then only the remaining
				// descendants, because Except removes the children already tested.
				if(@operator == Search.ComparisonOperator.IsCurrentUser)
				{
					if(@operator.Compare(entity.Children, null))
						return true;
					var all = entity.Children.GetAllEntities();
					return @operator.Compare(all.Except(entity.Children), null);
				}
			}
			return false;
		}

		private static bool MatchCore(Search.Path.AllParentObjectsPathItem item, int index, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			if(item.Path.Count > index + 1)
			{
				var nextIndex = index + 1;
				var nextItem = item.Path[nextIndex];

				// Mirrors the descendant search, but goes upward through parent hierarchy links.
				if(entity._table.HierarchyType == ReferenceHierarchyType.None)
				{
					var set = new HashSet<Guid>();
					foreach (var h in entity.Parents.Hierarchy)
					{
						if(set.Add(h.Guid))
							if(Match(nextItem, nextIndex, h.Parent, h, @operator, value))
								return true;
					}

					foreach (var h in entity.Parents.GetAllHierarchy())
					{
						if(set.Add(h.Guid))
							if(Match(nextItem, nextIndex, h.Parent, h, @operator, value))
								return true;
					}
				}
				else
				{
					// In a tree each entity has one parent, so the search climbs upward. It tries
					// the next item on the parent, and if that fails it re-applies this item to
					// the parent. For example, for C under B under root A, it tries B, then A,
					// then stops at A's null parent with false.
					var next = entity.Parent;
					if(next != null)
					{
						if(Match(nextItem, nextIndex, next, null, @operator, value))
							return true;
						else
							return Match(item, index, next, null, @operator, value);
					}
				}
				return false;
			}
			else
				return @operator.Compare(entity.Parents.FirstOrDefault(), null);
		}

        private static bool MatchCore(Search.Path.ChildObjectsPathItem item, int index, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			if(item.Path.Count > index + 1)
			{
				var nextIndex = index + 1;
				var nextItem = item.Path[nextIndex];

				// Unlike the all-children step, only direct children are visited here, so no
				// duplicate guard is needed.
				if(entity._table.HierarchyType == ReferenceHierarchyType.None)
				{
					foreach (var h in entity.Children.Hierarchy)
					{
						if(Match(nextItem, nextIndex, h.Child, h, @operator, value))
							return true;
					}
				}
				else
				{
					foreach (var e in entity.Children)
					{
						if(Match(nextItem, nextIndex, e, null, @operator, value))
							return true;
					}
				}
				return false;
			}
			else
				return @operator.Compare(entity.Children.FirstOrDefault(), null);
		}

        private static bool MatchCore(Search.Path.MasterObjectPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			// The master can be a plain entity or a hierarchy link. For a link, its Child is
			// matched and the link is passed along. A path that ends on this item always yields
			// false.
			if(entity.Master is Entity)
			{

				return item.Path.Count > index + 1 && Match(item.Path[index + 1], index + 1, (Entity)entity.Master, null, @operator, value);
			}
			else if(entity.Master is HierarchyEntity)
			{
				var mhentity = (HierarchyEntity)entity.Master;
				return item.Path.Count > index + 1 && Match(item.Path[index + 1], index + 1, mhentity.Child, mhentity, @operator, value);
			}
			return false;
		}

		private static bool MatchCore(Search.Path.HierarchyGroupPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			if(item.Path.Count > index + 1)
				return Match(item.Path[index + 1], index + 1, entity, hierarchyEntity, @operator, value);

			// On the last item the comparison is made against the entity's Parent, with null as
			// the value.
			return @operator.Compare(entity.Parent, null);
		}

		private static bool MatchCore(Search.Path.LinkPathItem item, int index, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			var masterGroup = item.Group;
			BaseEntity parent;
			if(!masterGroup.IsHierarchyTable)
				parent = entity;
			else
				parent = hierarchyEntity;
			// For a to-one link, a link that cannot be read is compared as null. A link that reads
			// as null while more path remains yields false instead of recursing.
			if(masterGroup.IsLinkToOne)
			{
				if(parent.TryGetLinkEntity(masterGroup.Guid, out var currentEntity))
				{
					if(item.Path.Count > index + 1)
					{
						return currentEntity != null && Match(item.Path[index + 1], index + 1, currentEntity, null, @operator, value);
					}
					else
					{
						return @operator.Compare(currentEntity, value);
					}
				}
				else
					return @operator.Compare(null, value);
			}
			else if(masterGroup.IsLinkToMany)
				return MatchToManyRelation(item, index, entity, hierarchyEntity, @operator, value);
			else if(masterGroup.IsAnyReferenceLink)
			{
				// Any-reference links are read from the entity itself and compare only their first
				// linked entity. If the link cannot be read, the item falls through to the
				// pass-through.
				if(entity.TryGetLinkEntities(masterGroup.Guid, out var lEntity))
				{
					return @operator.Compare(lEntity.FirstOrDefault(), value);
				}
			}
			return MatchBaseCore(item, index, entity, hierarchyEntity, @operator, value);
		}

		private static bool MatchCore(Search.Path.ParameterPathItem item, Entity entity, HierarchyEntity hierarchyEntity, Search.ComparisonOperator @operator, object value)
		{
			var parameter = item.Parameter;
			// Extended parameters are resolved on the entity, and may also match through aliases.
			if(parameter.IsExtended)
				return MatchExtendedParameter(parameter, entity, @operator, value);
			BaseEntity parent;
			// A parameter stored in a hierarchy table is read from the hierarchy link; that link
			// is null whenever the step before it did not supply one.
			if(!parameter.Group.IsHierarchyTable)
				parent = entity;
			else
				parent = hierarchyEntity;
			return MatchParameterValue(EntityParameterManager.GetParameterId(parameter), parameter, parent, @operator, value);
		}

		private static bool MatchExtendedParameter(ParameterInfo parameter, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			if(MatchParameterValue(EntityParameterManager.GetParameterId(parameter), parameter, entity, @operator, value))
				return true;

			// Aliases are tried only for non-virtual extended parameters that have an alias list.
			// Only aliases in the entity's own parameter group count, and any matching alias is
			// enough.
			if(parameter.IsVirtual || !(parameter is Model.Internal.Structure.ExtendedParameterInfo extended) || extended.Aliases == null)
				return false;

			bool belongsToEntityGroup(ExtendedParameterReferenceLink x)
			{
				return x.GroupId == entity.ParameterGroup.Id;
			}

			foreach (var alias in extended.Aliases.Where(belongsToEntityGroup))
			{
				if(MatchParameterValue(alias.Key.Id, parameter, entity, @operator, value))
					return true;
			}

			return false;
		}

		private static bool MatchParameterValue(int parameterId, ParameterInfo parameter, BaseEntity entity, Search.ComparisonOperator @operator, object value)
		{
			// A null entity or a missing parameter value yields false. The search value is
			// converted to the parameter's type before the comparison.
			return entity != null && entity.TryGetParameter(parameterId, out var result) && @operator.Compare(result, parameter.ConvertTermValue(value));
		}

		private static bool MatchCore(Search.Path.ParentObjectPathItem item, int index, Entity entity, Search.ComparisonOperator @operator, object value)
		{
			if(item.Path.Count > index + 1)
			{
				var next = entity.Parent;
				// With more path left the step follows only the single Parent, and a missing
				// parent yields false.
				return next != null && Match(item.Path[index + 1], index + 1, next, null, @operator, value);
			}
			else
			{
				if(entity._table.HierarchyType == ReferenceHierarchyType.None)
				{
					// In a linear hierarchy an entity can have several parents. A positive
					// operator needs any one parent to match. A negative operator needs every
					// parent to pass the comparison.
					if(@operator.Type == Search.ComparisonOperatorType.Equal)
					{
						return entity.Parents.Any(x => @operator.Compare(x, value));
					}
					else if(@operator.Type == Search.ComparisonOperatorType.NotEqual)
					{
						return entity.Parents.All(x => @operator.Compare(x, value));
					}
				}
				// Trees, and operators other than Equal or NotEqual, are compared against the
				// single Parent.
				return @operator.Compare(entity.Parent, value);
			}
		}
	}
}
