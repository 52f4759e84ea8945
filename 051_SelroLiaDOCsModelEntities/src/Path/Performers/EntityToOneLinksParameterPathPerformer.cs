/*
 * Follows a chain of to-one links hop by hop from a starting object and reads one parameter from
 * the last object, in both the entity model and the desktop reference model. Any missing link or
 * target ends the walk with null. With no link ids, the start object's own parameter is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToOneLinksParameterPathPerformer : EntityPathPerformer
	{
		private readonly List<int> _linkIds;
		private readonly ParameterInfo _parameterInfo;
		private readonly int _parameterId;
		private readonly (Type Type, ParameterType ParameterType) _parameterType;

		public EntityToOneLinksParameterPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			// Settings of any other type make this cast throw.
			var castedSettings = (LinksParameterPathPerformerSettings)settings;

			_linkIds = castedSettings.LinkIds;
			_parameterInfo = castedSettings.Parameter;
			_parameterId = _parameterInfo.Id;
			_parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			return _parameterType;
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
		{
			return _parameterType;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			var master = _getEntityMaster(entity, hierarchyEntity);

			foreach (var linkId in _linkIds)
			{
				// The out argument replaces master, so each link is taken from the previous hop's
				// target. With links [3, 8], link 3 is followed from the start and link 8 from its
				// target.
				if (!master.TryGetLinkBaseEntity(linkId, out master) ||
					master is null)
				{
					return null;
				}
			}

			if (!master.TryGetParameter(_parameterId, out var value))
			{
				return null;
			}

			return value;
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

				// An unloaded hop loads from the slave group's storage when that is found. A null
				// load ends the walk with null instead of falling back to the linked object.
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

				// This line is reached when the link is loaded or no storage was found.
				desktopObject = linked.LinkedObject;

				if (desktopObject is null)
				{
					return null;
				}
			}

			var parameter = desktopObject.ParameterValues.GetParameter(_parameterId);

			// A target without the parameter gives null rather than throwing.
			if (parameter is null)
				return null;

			return parameter.Value;
		}
	}
}
