/*
 * Returns the reference objects or entities reached through one to-many link, identified by the
 * link id from the settings. Entities get their linked entities through TryGetLinkBaseEntities.
 * Reference objects look the link up in the direct to-many list, then in the swapped list. If a
 * one-to-many link is not loaded, its objects are read from the slave reference in storage when
 * possible, and otherwise from link.Objects. GetOneValue applies the same steps but keeps only the
 * first object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToManyLinkPathPerformer : EntityPathPerformer
	{
		private readonly Int32 _linkId;

		public EntityToManyLinkPathPerformer(LinkPathPerformerSettings settings) : base(settings)
		{
			_linkId = settings.LinkId;
		}

		#region Инициализация типов

		public sealed override ValueTuple<Type, ParameterType> GetValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(ReferenceObject[]), null);

		public sealed override ValueTuple<Type, ParameterType> GetOneValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(ReferenceObject), null);

		#endregion Инициализация типов

		/// <summary>
		/// When the master has no such link, an empty BaseEntity array is returned, so callers get
		/// an empty list rather than null.
		/// </summary>
		public sealed override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> _getEntityMaster(entity, hierarchyEntity).TryGetLinkBaseEntities(_linkId, out var list)
				? list : (IReadOnlyList<BaseEntity>)Array.Empty<BaseEntity>();

		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> _getEntityMaster(entity, hierarchyEntity).TryGetLinkBaseEntities(_linkId, out var list)
				? list.FirstOrDefault() : null;

		#region Для ReferenceObject

		public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var master = _getMaster(referenceObject, hierarchyLink);

			// The direct ToMany collection is searched first, and SwappedToMany only when no
			// direct link has the id.
			var link = (master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId));
			if (link is null || link.IsEmptyLinkedObjectsId) return Array.Empty<ReferenceObject>();

			// Storage lookup needs both an unloaded state and a OneToManyLink; if no slave
			// reference is found, execution falls back to link.Objects.
			if (link.State != LoadState.Loaded && link is OneToManyLink oneToManyLink)
			{
				var reference = master.Reference.FindStorageInReference()?.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null) return oneToManyLink.GetObjectsFromReference(reference);
			}

			// Copies link.Objects into a new list, so the caller does not receive the link's own
			// collection.
			return new List<ReferenceObject>(link.Objects);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var master = _getMaster(referenceObject, hierarchyLink);

			var link = master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId);
			// A missing link or an empty id set gives null without loading anything.
			if (link is null || link.IsEmptyLinkedObjectsId) return null;

			if (link.State != LoadState.Loaded && link is OneToManyLink oneToManyLink)
			{
				var reference = master.Reference.FindStorageInReference()?.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null) return oneToManyLink.GetObjectsFromReference(reference).FirstOrDefault();
			}

			return link.Objects.FirstOrDefault();
		}

		#endregion Для ReferenceObject
	}
}
