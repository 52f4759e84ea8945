/*
 * Reads one parameter from the object at the end of a single to-one link, for both the entity
 * model and the desktop reference model. It returns null whenever the link, its target or the
 * parameter is missing.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToOneLinkParameterPathPerformer : EntityPathPerformer
	{
		private readonly int _linkId;
		private readonly ParameterInfo _parameterInfo;
		private readonly int _parameterId;
		private readonly (Type Type, ParameterType ParameterType) _parameterType;

		public EntityToOneLinkParameterPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			// Settings of any other type make this cast throw InvalidCastException.
			var castedSettings = (LinkParameterPathPerformerSettings)settings;

			_linkId = castedSettings.LinkId;
			_parameterInfo = castedSettings.Parameter;
			_parameterId = _parameterInfo.Id;
			_parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
		}

		public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			// One link yields at most one value, so both language types are the parameter's real
			// type.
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

			// Three cases give null: no link, a link with a null target, or a target without the
			// parameter.
			if (!master.TryGetLinkBaseEntity(_linkId, out var linkedBaseEntity) ||
				linkedBaseEntity is null ||
				!linkedBaseEntity.TryGetParameter(_parameterId, out var value))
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

			// Only to-one links, direct or swapped, are read; a to-many link with this id gives
			// null.
			var linked = links.ToOne.Find(_linkId) ?? links.SwappedToOne.Find(_linkId);

			if (linked is null || linked.IsEmptyLinkedObjectsId)
			{
				return null;
			}

			// An unloaded link loads its object from the slave group's storage when that is found.
			// Without that storage, the already linked object is read.
			if (linked.State != LoadState.Loaded)
			{
				var reference = desktopObject.Reference.FindStorageInReference()?.Get(linked.LinkGroup.SlaveGroupId);

				if (reference is not null)
				{
					desktopObject = linked.GetObjectFromReference(reference, StaticReferenceLoadSettings.None);

					return desktopObject?.ParameterValues.GetParameter(_parameterId)?.Value;
				}
			}

			desktopObject = linked.LinkedObject;

			return desktopObject?.ParameterValues.GetParameter(_parameterId)?.Value;
		}
	}
}
