/*
 * Follows a to-many link from an Entity or ReferenceObject and passes each linked object to a
 * second performer, merging what it returns. GetValue gets the linked list from the links
 * performer, returns it unchanged when empty, returns the second performer's result directly for a
 * single linked object of the input's kind, and otherwise concatenates the per-object results.
 * GetOneValue takes the first element of that result, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityLinksWithAllChildrenPathPerformer : EntityPathPerformer
	{
		private readonly EntityToManyLinksPathPerformer _linksPerformer;
		private readonly EntityAllChildrenPathPerformer _performer;

		public EntityLinksWithAllChildrenPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			// The settings must be a LinksPathPerformerSettings, or this cast throws
			// InvalidCastException when the object is constructed.
			_linksPerformer = new EntityToManyLinksPathPerformer((LinksPathPerformerSettings)settings);
			_performer = new EntityAllChildrenPathPerformer(settings);
		}

		#region Инициализация типов

		public sealed override ValueTuple<Type, ParameterType> GetValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(DesktopObject[]), null);

		public sealed override ValueTuple<Type, ParameterType> GetOneValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(DesktopObject), null);

		#endregion Инициализация типов

		public sealed override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var list = (List<BaseEntity>)_linksPerformer.GetValue(entity, hierarchyEntity);
			if (list.Count == 0) return list;
			// With one linked Entity, the second performer's result is returned as is, without
			// being copied into a new list.
			if (list.Count == 1 && list[0] is Entity) return _performer.GetValue((Entity)list[0]);

			var _list = new List<BaseEntity>(list.Count);
			// OfType drops linked items that are not Entity. The capacity is only a starting size,
			// because each item may add several elements.
			foreach (var e in list.OfType<Entity>())
				_list.AddRange((IEnumerable<BaseEntity>)_performer.GetValue(e));
			return _list;
		}

		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> ((IReadOnlyList<BaseEntity>)GetValue(entity, hierarchyEntity)).FirstOrDefault();

		#region Для ReferenceObject

		public override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var list = (List<DesktopObject>)_linksPerformer.GetValue(referenceObject, hierarchyLink);
			if (list.Count == 0) return list;
			if (list.Count == 1 && list[0] is ReferenceObject) return _performer.GetValue((ReferenceObject)list[0]);

			var _list = new List<DesktopObject>(list.Count);
			// As in the Entity overload, items that are not ReferenceObject are skipped.
			foreach (var ro in list.OfType<ReferenceObject>())
				_list.AddRange((IEnumerable<DesktopObject>)_performer.GetValue(ro));
			return _list;
		}

		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
			=> ((IReadOnlyList<DesktopObject>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();

		#endregion Для ReferenceObject
	}
}
