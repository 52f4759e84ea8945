/*
 * Reads one parameter from the objects reached by following a chain of link ids, in both the
 * entity model and the desktop reference model. The constructor caches the links, the parameter id
 * and the parameter's real type for every read. The many-value reads expand the chain breadth
 * first and return one value per reached object. The entity one-value read walks depth first and
 * stops at the first value found.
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
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToManyLinksParameterPathPerformer : EntityPathPerformer
	{
		private readonly List<int> _linkIds;
		private readonly int _lastLevel;
		private readonly ParameterInfo _parameterInfo;
		private readonly int _parameterId;
		private readonly (Type Type, ParameterType ParameterType) _parameterType;

		public EntityToManyLinksParameterPathPerformer(LinksParameterPathPerformerSettings settings) : base(settings)
		{
			_linkIds = settings.LinkIds;
			// TryGetOneValue reads the parameter once its level reaches this count of links.
			_lastLevel = _linkIds.Count;
			_parameterInfo = settings.Parameter;
			_parameterId = _parameterInfo.Id;
			_parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			// The many-value type is an array of the parameter's real type; for example, int gives
			// int[].
			return
				new
				(
					_parameterType.Type.MakeArrayType(),
					_parameterType.ParameterType
				);
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
		{
			return _parameterType;
		}

		public sealed override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var master = _getEntityMaster(entity, hierarchyEntity);

			var objects = new List<BaseEntity>() { master };

			// Each pass replaces the current level with all targets of this link. Objects that
			// lack the link drop out, and a target reached twice appears twice. With no link ids,
			// only the master is read.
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

			return
				objects
				.Select
				(
					linkedBaseEntity =>
					{
						if (!linkedBaseEntity.TryGetParameter(_parameterId, out var value))
							return null;

						return value;
					}
				)
				.ToList();
		}

		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var master = _getEntityMaster(entity, hierarchyEntity);

			// Link 0 is followed here and the rest in TryGetOneValue from level 1; an empty link
			// list makes this index throw. With links [5, 7], link 5 is followed here, link 7 at
			// level 1, and the parameter is read at level 2.
			if (!master.TryGetLinkBaseEntities(_linkIds[0], out var baseEntities))
				return null;

			foreach (var baseEntity in baseEntities)
			{
				if (TryGetOneValue(baseEntity, 1, out var value))
				{
					return value;
				}
			}

			return null;
		}

		/// <summary>
		/// Depth first: the first branch whose end entity has the parameter wins. Entities without
		/// the parameter are skipped rather than giving null.
		/// </summary>
		private bool TryGetOneValue(BaseEntity master, int level, out object value)
		{
			if (level == _lastLevel)
			{
				return master.TryGetParameter(_parameterId, out value);
			}

			if (!master.TryGetLinkBaseEntities(_linkIds[level], out var baseEntities))
			{
				value = null;
				return false;
			}

			level++;

			foreach (var baseEntity in baseEntities)
			{
				if (TryGetOneValue(baseEntity, level, out value))
				{
					return true;
				}
			}

			value = null;
			return false;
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

					// A to-one link, direct or swapped, is tried first. Once one is found, to-many
					// links with the same id are not checked for this object, even if the to-one
					// link yielded nothing.
					var linked = links.ToOne.Find(linkId) ?? links.SwappedToOne.Find(linkId);

					if (linked is not null)
					{
						if (!linked.IsEmptyLinkedObjectsId)
						{
							// An unloaded link is loaded from the reference found in storage for
							// its slave group. If no such reference is found, the already linked
							// object is used.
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
						// Only an unloaded one-to-many link is loaded from storage; every other
						// to-many link adds its current Objects.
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

			// Objects without the parameter give null, which keeps one entry per reached object.
			return
				objects
				.Select
				(
					linkedDesktopObject => (object)linkedDesktopObject.ParameterValues.GetParameter(_parameterId)?.Value
				)
				.ToList();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			// Returns the first entry, or null if nothing was reached. A null first entry is
			// returned even when later objects have the value.
			return ((IReadOnlyList<object>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
		}
	}
}
