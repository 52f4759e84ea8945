/*
 * Follows a chain of to-one links hop by hop and returns the last object reached, in both the
 * entity model and the desktop reference model, reporting ReferenceObject as the type. A missing
 * link or target at any hop gives null. With no link ids, the start object itself is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToOneLinksPathPerformer : EntityPathPerformer
	{
		private readonly List<int> _linkIds;

		public EntityToOneLinksPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			// A settings object that is not LinksPathPerformerSettings makes this cast throw.
			_linkIds = ((LinksPathPerformerSettings)settings).LinkIds;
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

			foreach (var linkId in _linkIds)
			{
				// Each hop overwrites master through the out argument, so the next link is read
				// from this target.
				if (!master.TryGetLinkBaseEntity(linkId, out master) ||
					master is null)
				{
					return null;
				}
			}

			return master;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var desktopObject = _getMaster(referenceObject, hierarchyLink);

			foreach (var linkId in _linkIds)
			{
				var links = desktopObject.Links;

				var linked = links.ToOne.Find(linkId) ?? links.SwappedToOne.Find(linkId);

				if (linked is null || linked.IsEmptyLinkedObjectsId)
				{
					return null;
				}

				// An unloaded hop loads from the slave group's storage when that is found, and a
				// null load stops with null. Otherwise the linked object is used.
				if (linked.State != LoadState.Loaded)
				{
					var reference = desktopObject.Reference.FindStorageInReference()?.Get(linked.LinkGroup.SlaveGroupId);

					if (reference is not null)
					{
						desktopObject = linked.GetObjectFromReference(reference, StaticReferenceLoadSettings.None);

						if (desktopObject is not null)
						{
							continue;
						}

						return null;
					}
				}

				desktopObject = linked.LinkedObject;

				if (desktopObject is null)
				{
					return null;
				}
			}

			return desktopObject;
		}
	}
}
