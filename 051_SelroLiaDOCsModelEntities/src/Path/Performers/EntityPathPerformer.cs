/*
 * Serves as the base for path performers that read values from entities, and as their factory.
 * Build maps each settings type to a concrete performer. For link kinds, the IsToManyLinks flag
 * picks the to-one or to-many class. At construction, each performer fixes how it finds its
 * master: either the plain entity or the hierarchy node, according to FromHierarchy. Subclasses
 * then read parameters or links from that master through _getEntityMaster.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	public abstract class EntityPathPerformer : PathPerformer
	{
		/// <summary>
		/// Set once in the constructor. It ignores the entity when FromHierarchy is true, and
		/// otherwise falls back to the hierarchy node's child only when the entity is null.
		/// </summary>
		protected readonly Func<Entity, HierarchyEntity, BaseEntity> _getEntityMaster;

		protected EntityPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			_getEntityMaster = settings.FromHierarchy ? (Func<Entity, HierarchyEntity, BaseEntity>)GetMasterHierarchy :
				GetMasterObject;
		}

		public static EntityPathPerformer Build(PathPerformerSettings settings)
		{
			// A null settings throws before dispatch; an unknown Type throws NotSupportedException
			// that carries the enum's text.
			if (settings is null) throw new ArgumentNullException(nameof(settings));
			switch (settings.Type)
			{
				case PathPerformerType.Parameter:
					return new EntityParameterPathPerformer(settings);
				case PathPerformerType.Link:
					return BuildLink(settings);
				case PathPerformerType.LinkParameter:
					return BuildLinkParameter(settings);
				case PathPerformerType.Links:
					return BuildLinks(settings);
				case PathPerformerType.LinksParameter:
					return BuildLinksParameter(settings);
				case PathPerformerType.AllChildren:
					return new EntityAllChildrenPathPerformer(settings);
				case PathPerformerType.LinksWithAllChildren:
					return new EntityLinksWithAllChildrenPathPerformer(settings);
				default:
					throw new NotSupportedException(settings.Type.EnumToString());
			}
		}

		/// <summary>
		/// Each Build helper casts settings to its own settings subtype, so a Type that does not
		/// match its settings class raises InvalidCastException here.
		/// </summary>
		private static EntityPathPerformer BuildLink(PathPerformerSettings settings)
		{
			var _settings = (LinkPathPerformerSettings)settings;
			if (!_settings.IsToManyLinks) return new EntityToOneLinkPathPerformer(_settings);
			return new EntityToManyLinkPathPerformer(_settings);
		}

		private static EntityPathPerformer BuildLinkParameter(PathPerformerSettings settings)
		{
			var _settings = (LinkParameterPathPerformerSettings)settings;
			if (!_settings.IsToManyLinks) return new EntityToOneLinkParameterPathPerformer(_settings);
			return new EntityToManyLinkParameterPathPerformer(_settings);
		}

		private static EntityPathPerformer BuildLinks(PathPerformerSettings settings)
		{
			var _settings = (LinksPathPerformerSettings)settings;
			if (!_settings.IsToManyLinks) return new EntityToOneLinksPathPerformer(_settings);
			return new EntityToManyLinksPathPerformer(_settings);
		}

		private static EntityPathPerformer BuildLinksParameter(PathPerformerSettings settings)
		{
			var _settings = (LinksParameterPathPerformerSettings)settings;
			if (!_settings.IsToManyLinks) return new EntityToOneLinksParameterPathPerformer(_settings);
			return new EntityToManyLinksParameterPathPerformer(_settings);
		}

		/// <summary>
		/// Single-valued performers inherit this, so their multi-value query returns the same
		/// object as GetOneValue.
		/// </summary>
		public virtual object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> GetOneValue(entity, hierarchyEntity);

		public abstract object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null);

		/// <summary>
		/// With entity null, hierarchyEntity must be non-null, or reading Child throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static BaseEntity GetMasterObject(Entity entity, HierarchyEntity hierarchyEntity)
			=> entity ?? hierarchyEntity.Child;

		/// <summary>
		/// Returns the hierarchy node itself, so parameters and links are read from the node and
		/// not from its child.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static BaseEntity GetMasterHierarchy(Entity entity, HierarchyEntity hierarchyEntity)
			=> hierarchyEntity;
	}
}
