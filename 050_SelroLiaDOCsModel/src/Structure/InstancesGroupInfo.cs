/*
 * Lazily resolves the references, relation groups and main class described by one
 * ObjectsInstancesData record against a server connection's reference catalog. Each synchronous
 * property and its async getter fill the same cache field, so whichever runs first stores the
 * result for both; the main class is the exception, since its async getter stores nothing. A null
 * result is not kept, so the lookup runs again on the next read. Every relation and the main class
 * are found through the instances reference, so they come back null when that reference cannot be
 * found.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

namespace SelroLia.DOCs.Model.Structure
{
	public sealed class InstancesGroupInfo
	{
		private readonly ServerConnection _connection;
		private readonly ObjectsInstancesData _objectsInstancesData;
		private ReferenceInfo _masterReference;
		private ReferenceInfo _instancesReference;
		private ParameterGroup _linkToObject;
		private ParameterGroup _linkToHierarchy;
		private ParameterGroup _linkToSourceStructureInstances;
		private ParameterGroup _linkToAltRep;
		private ClassObject _instanceMainClass;

		internal InstancesGroupInfo(ServerConnection connection, ObjectsInstancesData objectsInstancesData)
		{
			_connection =
				connection;

			_objectsInstancesData =
				objectsInstancesData;
		}

		/// <summary>
		/// Takes the connection from the parent group and the instances record from that group's
		/// source.
		/// </summary>
		internal InstancesGroupInfo(ParameterGroup parentGroup)
			: this(parentGroup.Connection, parentGroup.Source.ObjectsInstancesData)
		{
		}

		public int MasterReferenceId => _objectsInstancesData.MasterReferenceID;

		public int InstancesReferenceId => _objectsInstancesData.InstancesReferenceID;

		public int LinkToObjectId => _objectsInstancesData.LinkToObjectID;

		public int LinkToHierarchyId => _objectsInstancesData.LinkToHierarchyID;

		public int InstanceMainClassId => _objectsInstancesData.InstanceMainClassID;

		/// <summary>
		/// The ??= stores only non-null values, so a missing record or a failed Find repeats the
		/// lookup on every read.
		/// </summary>
		public ReferenceInfo MasterReference => _masterReference ??=
			_objectsInstancesData == null ? null : _connection.ReferenceCatalog.Find(_objectsInstancesData.MasterReferenceID);

		public ReferenceInfo InstancesReference => _instancesReference ??=
			_objectsInstancesData == null ? null : _connection.ReferenceCatalog.Find(_objectsInstancesData.InstancesReferenceID);

		public ParameterGroup LinkToObject => _linkToObject ??=
			_objectsInstancesData == null ? null : InstancesReference?.Description.FindRelation(_objectsInstancesData.LinkToObjectID);

		public ParameterGroup LinkToHierarchy => _linkToHierarchy ??=
			_objectsInstancesData == null ? null : InstancesReference?.Description.FindRelation(_objectsInstancesData.LinkToHierarchyID);

		public ClassObject InstanceMainClass => _instanceMainClass ??=
			_objectsInstancesData == null ? null : InstancesReference?.Classes.Find(_objectsInstancesData.InstanceMainClassID);

		/// <summary>
		/// An ID of 0 yields null without resolving the instances reference at all.
		/// </summary>
		public ParameterGroup LinkToSourceStructureInstances => _linkToSourceStructureInstances ??=
			_objectsInstancesData == null || _objectsInstancesData.LinkToInstancesMappingID == 0
				? null
				: InstancesReference?.Description.FindRelation(_objectsInstancesData.LinkToInstancesMappingID);

		public ParameterGroup LinkToAltRep => _linkToAltRep ??=
			_objectsInstancesData == null || _objectsInstancesData.LinkToAltRepID == 0
				? null
				: InstancesReference?.Description.FindRelation(_objectsInstancesData.LinkToAltRepID);

		/// <summary>
		/// Shares _masterReference with the MasterReference property, so a value cached by either
		/// is returned by both.
		/// </summary>
		public async ValueTask<ReferenceInfo> GetMasterReferenceAsync(CancellationToken token = default)
		{
			return _masterReference ??=
				await GetOrInitializeReferenceAsync(_objectsInstancesData?.MasterReferenceID, token).ConfigureAwait(false);
		}

		public async ValueTask<ReferenceInfo> GetInstancesReferenceAsync(CancellationToken token = default)
		{
			return _instancesReference ??=
				await GetOrInitializeReferenceAsync(_objectsInstancesData?.InstancesReferenceID, token).ConfigureAwait(false);
		}

		public async ValueTask<ParameterGroup> GetLinkToObjectAsync(CancellationToken token = default)
		{
			return _linkToObject ??=
				await GetOrInitializeInstanceLinkAsync(_objectsInstancesData?.LinkToObjectID, token).ConfigureAwait(false);
		}

		public async ValueTask<ParameterGroup> GetLinkToHierarchyAsync(CancellationToken token = default)
		{
			return _linkToHierarchy ??=
				await GetOrInitializeInstanceLinkAsync(_objectsInstancesData?.LinkToHierarchyID, token).ConfigureAwait(false);
		}

		public async ValueTask<ParameterGroup> GetLinkToSourceStructureInstancesAsync(CancellationToken token = default)
		{
			return _linkToSourceStructureInstances ??=
				await GetOrInitializeInstanceLinkAsync(_objectsInstancesData?.LinkToInstancesMappingID, token).ConfigureAwait(false);
		}

		public async ValueTask<ParameterGroup> GetLinkToAltRepAsync(CancellationToken token = default)
		{
			return _linkToAltRep ??=
				await GetOrInitializeInstanceLinkAsync(_objectsInstancesData?.LinkToAltRepID, token).ConfigureAwait(false);
		}

		/// <summary>
		/// This result is not stored in _instanceMainClass, so each call repeats the Find. With no
		/// instances record the instances reference is null, and ?. skips the rest of the chain, so
		/// the record is never read.
		/// </summary>
		public async ValueTask<ClassObject> GetInstanceMainClassAsync(CancellationToken token = default)
		{
			return (await GetInstancesReferenceAsync(token).ConfigureAwait(false))
				?.Classes.Find(_objectsInstancesData.InstanceMainClassID);
		}

		private async ValueTask<ReferenceInfo> GetOrInitializeReferenceAsync(
			int? groupId, CancellationToken token = default)
		{
			// A null ID comes from the callers' ?. when there is no instances record; an ID of 0
			// is still passed to Find.
			if (!groupId.HasValue)
			{
				return null;
			}

			return (await _connection.GetReferenceCatalogAsync(token).ConfigureAwait(false))
				.Find(groupId.Value);
		}

		private async ValueTask<ParameterGroup> GetOrInitializeInstanceLinkAsync(
			int? groupId, CancellationToken token = default)
		{
			// A null ID (no record) and an ID of 0 both give null, so the async link getters never
			// call FindRelation with 0.
			if (!groupId.HasValue || groupId.Value == 0)
			{
				return null;
			}

			// Goes through GetInstancesReferenceAsync, which caches the instances reference, so
			// several link lookups share one catalog lookup once it succeeds.
			return (await GetInstancesReferenceAsync(token).ConfigureAwait(false))?.Description.FindRelation(groupId.Value);
		}
	}
}
