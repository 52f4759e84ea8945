/*
 * Builds separate copies of hierarchy links, each with a new Guid and new Parameter objects
 * carrying the original ids and values. The link parameter groups are resolved once per factory,
 * either loaded from the hierarchy group tree of the reference or passed in, and they decide which
 * groups' links are copied. A deleted original becomes a copy that is not marked deleted but is
 * flagged DeletedInDesignContext, and it gets no links or structure types. Design-context id,
 * dates, substitution id and conflict state are copied in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

#nullable enable

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	/// <summary>
	/// Постоявляет фабричный метод копирования связей на иерархии.
	/// </summary>
	internal sealed class HierarchyLinkDataCopyFactory
	{
		/// <summary>
		/// Link parameter groups of the hierarchy; only links in groups listed here are carried
		/// over to copies.
		/// </summary>
		private readonly List<ParameterGroup> _hierarchyLinkGroups;
		
		/// <summary>
		/// Finds the hierarchy group for the reference's master group and takes the link groups
		/// from its loaded child group tree.
		/// </summary>
		public HierarchyLinkDataCopyFactory(
			ComplexHierarchyReferenceGateway referenceGateway,
			DatabaseGateway database,
			ClientSessionData? session)
		{
			if (referenceGateway is null)
			{
				throw new ArgumentNullException(nameof(referenceGateway));
			}
			
			var parameterGroupsGateway = new ParameterGroupsGateway(
				database,
				session);
			var hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(
				referenceGateway.MasterGroup.Key.Id, true);
			_hierarchyLinkGroups = parameterGroupsGateway.GetParameterGroupTree(
				hierarchyGroup.Key.Guid, LoadChildParameterGroupsMode.All, false).GetLinks();
		}
		
		public HierarchyLinkDataCopyFactory(List<ParameterGroup> hierarchyLinkGroups) =>
			_hierarchyLinkGroups =
				hierarchyLinkGroups ?? throw new ArgumentNullException(nameof(hierarchyLinkGroups));

		/// <summary>
		/// Создает копию связи.
		/// </summary>
		/// <param name="link">Связь.</param>
		/// <returns>Копия связи.</returns>
		public HierarchyLinkData CreateCopy(HierarchyLinkData link) =>
			CopyHierarchyLinkData<HierarchyLinkData>(link, _hierarchyLinkGroups);
		
		/// <summary>
		/// Создает копию связи.
		/// </summary>
		/// <param name="link">Связь.</param>
		/// <typeparam name="T">Тип связи.</typeparam>
		/// <returns>Копия связи.</returns>
		public T CreateCopy<T>(HierarchyLinkData link) where T : HierarchyLinkData, new() =>
			CopyHierarchyLinkData<T>(link, _hierarchyLinkGroups);

		/// <summary>
		/// The new T starts with the original's parent, object, revision and logical object values,
		/// and its parameter list is sized to the original's count.
		/// </summary>
		private static T CopyHierarchyLinkData<T>(
			HierarchyLinkData originalLinkData, IReadOnlyCollection<ParameterGroup> hierarchyLinkGroups)
			where T : HierarchyLinkData, new()
		{
			var linkData = new T
			{
				ParentId = originalLinkData.ParentId,
				ObjectId = originalLinkData.ObjectId,
				AutoSelectRevision = originalLinkData.AutoSelectRevision,
				LogicalObjectGuid = originalLinkData.LogicalObjectGuid
			};
			linkData.Parameters = new List<Parameter>(originalLinkData.Parameters.Count);
			var typedLinkData = linkData;
			foreach (var parameter in originalLinkData.Parameters)
			{
				typedLinkData.Parameters.Add(new Parameter(parameter.ParameterId, parameter.Value));
			}
			typedLinkData.Guid = Guid.NewGuid();

			if (originalLinkData.Deleted)
			{
				// A deleted original therefore yields a copy whose deletion is recorded only in
				// the design context.
				typedLinkData.DeletedInDesignContext = true;
				typedLinkData.Deleted = false;
			}
			else
			{
				// The parameters were already added above, so SetParameterValue finds each one by
				// id and assigns the same value again; if the original repeats an id, the first
				// entry ends up with the last value.
				foreach (var parameter in originalLinkData.Parameters)
				{
					SetParameterValue(typedLinkData, parameter.ParameterId, parameter.Value);
				}

				// Since && binds tighter than ||, this keeps groups that are not search query,
				// undefined or any-reference, and also keeps every asymmetric link group whatever
				// its type.
				foreach (var linkGroup in hierarchyLinkGroups
					.Where(x => x.LinkType != LinkType.SearchQuery && x.LinkType != LinkType.Undefined
					                                                          && x.LinkType != LinkType.AnyReference
					                                                          && x.LinkType != LinkType.AnyReference || x.IsAsymmetricLink))
				{
					// This lookup is on the copy, so the removal only touches objects already on
					// the copy for this group; the original's objects are added afterwards.
					var originalLinkGroup = typedLinkData.Links?.Find(gr => gr.GroupId == linkGroup.Key.Id);
					var originalDeletedLinkGroup = originalLinkData.DeletedLinks?.Find(gr => gr.GroupId == linkGroup.Key.Id);
					if (originalDeletedLinkGroup is not null)
					{
						foreach (var objectId in originalDeletedLinkGroup.Objects)
						{
							originalLinkGroup?.Objects.Remove(objectId);
						}
					}

					var links = originalLinkData.Links?.Find(gr => gr.GroupId == linkGroup.Key.Id);
					if (links is not null)
					{
						foreach (var objectId in links.Objects)
						{
							typedLinkData.AddLink(linkGroup.Key.Id, objectId, false);
						}
					}
				}
				
				CopyLinksToAnyReference(originalLinkData, typedLinkData, hierarchyLinkGroups);

				if (originalLinkData.StructureTypes is not null)
				{
					foreach (var structureType in originalLinkData.StructureTypes)
					{
						typedLinkData.AddStructureType(structureType);
					}
				}
					
				// StructureTypeId and DeletedInDesignContext follow the original only when the
				// original is not deleted.
				typedLinkData.StructureTypeId = originalLinkData.StructureTypeId;
				typedLinkData.DeletedInDesignContext = originalLinkData.DeletedInDesignContext;
			}
				
			typedLinkData.DesignContextId = originalLinkData.DesignContextId;
			typedLinkData.StartDate = originalLinkData.StartDate;
			typedLinkData.EndDate = originalLinkData.EndDate;
			typedLinkData.SubstitutedLinkId = originalLinkData.SubstitutedLinkId;
			typedLinkData.ConflictWithSubstitutedLink = originalLinkData.ConflictWithSubstitutedLink;

			return typedLinkData;
		}

		/// <summary>
		/// For each any-reference link group, every object entry of the original's matching groups
		/// is added under that group id, keeping its own group and object ids. Nothing is done when
		/// the original's AnyReferenceLinks or the target link is null.
		/// </summary>
		private static void CopyLinksToAnyReference(
			HierarchyLinkData originalLink, HierarchyLinkData link, IEnumerable<ParameterGroup> hierarchyLinkGroups)
		{
			if (originalLink?.AnyReferenceLinks is null || link is null)
			{
				return;
			}

			foreach (var linkGroup in hierarchyLinkGroups.Where(l => l.LinkType == LinkType.AnyReference))
			{
				var groupObjects = originalLink.AnyReferenceLinks
					.Where(l => l.GroupId == linkGroup.Key.Id);
				foreach (var groupObject in groupObjects)
				{
					groupObject.Objects?.ForEach(o => link.AddAnyReferenceLink(linkGroup.Key.Id, o.GroupId, o.ObjectId, false));
				}
			}
		}

		/// <summary>
		/// Reassigns the first parameter with this id, or appends a new one when no entry with that
		/// id exists.
		/// </summary>
		private static void SetParameterValue(HierarchyLinkData linkData, int parameterId, object value)
		{
			var parameter = linkData.Parameters.Find(p => p.ParameterId == parameterId);
			if (parameter is not null)
			{
				parameter.Value = value;
			}
			else
			{
				parameter = new Parameter(parameterId, value);
				linkData.Parameters.Add(parameter);
			}
		}
	}
}
