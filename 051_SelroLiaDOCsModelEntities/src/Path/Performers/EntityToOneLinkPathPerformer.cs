/*
 * Returns the object at the end of a single to-one link, for both the entity model and the desktop
 * reference model, and reports ReferenceObject as its type.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToOneLinkPathPerformer : EntityPathPerformer
	{
		private readonly int _linkId;

		public EntityToOneLinkPathPerformer(LinkPathPerformerSettings settings) : base(settings)
		{
			_linkId = settings.LinkId;
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			return (typeof(ReferenceObject), null);
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
		{
			return (typeof(ReferenceObject), null);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var master = _getEntityMaster(entity, hierarchyEntity);

			// A found link is returned as is, so its target may still be null.
			if (!master.TryGetLinkBaseEntity(_linkId, out var value))
			{
				return null;
			}

			return value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var desktopObject = _getMaster(referenceObject, hierarchyLink);

			var links = desktopObject.Links;

			// Only to-one links, direct or swapped, count; a missing or empty link gives null.
			var linked = links.ToOne.Find(_linkId) ?? links.SwappedToOne.Find(_linkId);

			if (linked is null || linked.IsEmptyLinkedObjectsId)
			{
				return null;
			}

			// An unloaded link is loaded from the slave group's storage if that is found.
			// Otherwise LinkedObject is returned, which may be null.
			if (linked.State != LoadState.Loaded)
			{
				var reference = desktopObject.Reference.FindStorageInReference()?.Get(linked.LinkGroup.SlaveGroupId);

				if (reference is not null)
				{
					return linked.GetObjectFromReference(reference, StaticReferenceLoadSettings.None);
				}
			}

			return linked.LinkedObject;
		}
	}
}
