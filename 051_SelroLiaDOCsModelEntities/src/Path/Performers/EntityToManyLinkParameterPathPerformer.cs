/*
 * Reads one parameter from every object reached through a to-many link and returns the values in
 * link order. For entities, the linked entities come from TryGetLinkBaseEntities. For reference
 * objects, the link is looked up in the direct list first and then in the swapped list. An
 * unloaded one-to-many link is read from the slave reference in storage when that reference can be
 * found. GetValue declares an array of the parameter's type, and GetOneValue declares the
 * parameter's type itself.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityToManyLinkParameterPathPerformer : EntityPathPerformer
	{
		private readonly Int32 _linkId;
		private readonly ParameterInfo _parameterInfo;
		private readonly Int32 _parameterId;
		private readonly ValueTuple<Type, ParameterType> _parameterType;

		public EntityToManyLinkParameterPathPerformer(LinkParameterPathPerformerSettings settings) : base(settings)
		{
			_linkId = settings.LinkId;
			_parameterInfo = settings.Parameter;
			_parameterId = _parameterInfo.Id;
			_parameterType = new ValueTuple<Type, ParameterType>(_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
		}

		#region Инициализация типов

		/// <summary>
		/// Builds the multi-value type as an array of the single parameter type, keeping the same
		/// ParameterType.
		/// </summary>
		public sealed override ValueTuple<Type, ParameterType> GetValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(_parameterType.Item1.MakeArrayType(), _parameterType.Item2);

		public sealed override ValueTuple<Type, ParameterType> GetOneValueLanguageType() => _parameterType;

		#endregion Инициализация типов

		public sealed override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
		{
			if (!_getEntityMaster(entity, hierarchyEntity).TryGetLinkBaseEntities(_linkId, out var list))
				return Array.Empty<Object>();

			// Keeps one slot for each linked entity, with null where the parameter is missing. For
			// example, three linked entities where only the second lacks it give [v1, null, v3].
			return list.Select(e => e.TryGetParameter(_parameterId, out var value) ? value : null).ToList();
		}

		/// <summary>
		/// Only the first linked entity is checked. If it lacks the parameter the result is null,
		/// even if later entities have it.
		/// </summary>
		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> _getEntityMaster(entity, hierarchyEntity).TryGetLinkBaseEntities(_linkId, out var list)
				&& (list.FirstOrDefault()?.TryGetParameter(_parameterId, out var value) ?? false) ? value : null;

		#region Для ReferenceObject

		public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var master = _getMaster(referenceObject, hierarchyLink);

			// Direct to-many links take precedence; the swapped collection is searched only when
			// no direct link has this id.
			var link = (master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId));
			// A missing link, or one with no linked ids, returns an empty array instead of
			// touching link.Objects.
			if (link is null || link.IsEmptyLinkedObjectsId) return Array.Empty<Object>();

			// The storage path is only attempted for an unloaded OneToManyLink. If storage has no
			// reference for the slave group, execution falls through to link.Objects.
			if (link.State != LoadState.Loaded && link is OneToManyLink oneToManyLink)
			{
				var reference = master.Reference.FindStorageInReference()?.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null) return oneToManyLink.GetObjectsFromReference(reference)
						.Select(ro => ro.ParameterValues.GetParameter(_parameterId)?.Value).ToList();
			}

			return link.Objects.Select(ro => ro.ParameterValues.GetParameter(_parameterId)?.Value).ToList();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var master = _getMaster(referenceObject, hierarchyLink);

			// Uses the same lookup order and storage fallback as GetValue, but reads only the
			// first linked object.
			var link = master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId);
			if (link is null || link.IsEmptyLinkedObjectsId) return null;

			if (link.State != LoadState.Loaded && link is OneToManyLink oneToManyLink)
			{
				var reference = master.Reference.FindStorageInReference()?.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null) return oneToManyLink.GetObjectsFromReference(reference).FirstOrDefault()?
						.ParameterValues.GetParameter(_parameterId)?.Value;
			}

			return link.Objects.FirstOrDefault()?.ParameterValues.GetParameter(_parameterId)?.Value;
		}

		#endregion Для ReferenceObject
	}
}
