/*
 * Returns the objects reached by following a chain of link ids from a starting object, in both the
 * entity model and the desktop reference model. The many-value reads expand the chain breadth
 * first and return the whole last level as a list. The one-value reads run the same expansion and
 * take its first element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToManyLinksPathPerformer : EntityPathPerformer
	{
		private readonly List<int> _linkIds;

		public EntityToManyLinksPathPerformer(LinksPathPerformerSettings settings) : base(settings)
		{
			_linkIds = settings.LinkIds;
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			// Both language types report ReferenceObject with no parameter type; the many-value
			// type is an array.
			return (typeof(ReferenceObject[]), null);
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
		{
			return (typeof(ReferenceObject), null);
		}

		public sealed override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var master = _getEntityMaster(entity, hierarchyEntity);

			var objects = new List<BaseEntity>() { master };

			// Each pass swaps the current level for all targets of this link. Objects that lack
			// the link drop out and duplicates stay. No link ids returns just the master, and a
			// dead end returns an empty list.
			foreach (var linkId in _linkIds)
			{
				var linkObjects = new List<BaseEntity>();

				foreach (var baseEntity in objects)
				{
					if (baseEntity.TryGetLinkBaseEntities(linkId, out var linkedObjects))
					{
						linkObjects.AddRange(linkedObjects);
					}
				}

				objects = linkObjects;
			}

			return objects;
		}

		public override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			// The whole chain is expanded before the first entity is taken; an empty result gives
			// null.
			return ((IReadOnlyList<BaseEntity>)GetValue(entity, hierarchyEntity)).FirstOrDefault();
		}

		public override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var desktopObject = _getMaster(referenceObject, hierarchyLink);

			var objects = new List<DesktopObject>() { desktopObject };

			foreach (var linkId in _linkIds)
			{
				var linkObjects = new List<DesktopObject>();

				foreach (var currentDesktopObject in objects)
				{
					var links = currentDesktopObject.Links;

					// A found to-one link, direct or swapped, ends work on this object, so a
					// to-many link with the same id is never read for it.
					var linked = links.ToOne.Find(linkId) ?? links.SwappedToOne.Find(linkId);

					if (linked is not null)
					{
						if (!linked.IsEmptyLinkedObjectsId)
						{
							// An unloaded to-one link loads through the slave group's storage when
							// that is found. Otherwise it falls back to the linked object, which
							// is skipped if null.
							if (linked.State != LoadState.Loaded)
							{
								var reference = desktopObject.Reference.FindStorageInReference()?.Get(linked.LinkGroup.SlaveGroupId);

								if (reference is not null)
								{
									desktopObject = linked.GetObjectFromReference(reference, StaticReferenceLoadSettings.None);

									if (desktopObject is null)
									{
										continue;
									}

									linkObjects.Add(desktopObject);

									continue;
								}
							}

							desktopObject = linked.LinkedObject;

							if (desktopObject is not null)
							{
								linkObjects.Add(desktopObject);
							}
						}

						continue;
					}

					var often = links.ToMany.Find(linkId) ?? links.SwappedToMany.Find(linkId);

					if (often is not null && !often.IsEmptyLinkedObjectsId)
					{
						// Only an unloaded one-to-many link loads from storage; other links add
						// their current Objects.
						if (often.State != LoadState.Loaded && often is OneToManyLink oneToManyLink)
						{
							var reference = desktopObject.Reference.FindStorageInReference()?.Get(often.LinkGroup.SlaveGroupId);

							if (reference is not null)
							{
								linkObjects.AddRange(oneToManyLink.GetObjectsFromReference(reference, StaticReferenceLoadSettings.None));

								continue;
							}
						}

						var referenceObjects = often.Objects;

						linkObjects.AddRange(referenceObjects);
					}
				}

				objects = (linkObjects);
			}

			return objects;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			return ((IReadOnlyList<object>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
		}
	}
}
