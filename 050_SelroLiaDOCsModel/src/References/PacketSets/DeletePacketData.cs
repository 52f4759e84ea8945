/*
 * Collects reference objects for one batch delete and carries it out in stages. PrepareDeleting is
 * called for each object first: it decides whether the object goes to the server, queues its key
 * and reference, and notes whether its class has linked characteristics. Delete or DeleteAsync
 * then clears those characteristics and sends all keys in one server call. The per-reference
 * results go to OnDeleting, which flags the objects, runs their post-delete steps and updates
 * reference orders. Disposing detaches the objects from this packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References.PacketSets
{
	using Characteristics;
	using Classes;
	using Data;
	using RPC.Client;
	using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

	internal sealed class DeletePacketData : DesktopObjectPacketSet<ReferenceObject>
    {
        #region Fields

        /// <summary>
        /// Per-class cache of whether the class has linked characteristics groups, so the check
        /// runs once per class. The flag below is the OR of all cached values and lets deletion
        /// skip the characteristics pass entirely.
        /// </summary>
        private readonly Dictionary<ClassObject, bool> _supportCharacteristics = new Dictionary<ClassObject, bool>();
        private bool _containsSupportCharacteristics;

        #endregion

        #region Constructors

        public DeletePacketData(int capacity)
        {
            Keys = new List<ObjectKey>(capacity);
            DataObjects = new List<DeleteObjectData>(capacity);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds keys only for server-bound objects, while DataObjects holds every recorded object,
        /// so Keys.Count can be smaller than Count.
        /// </summary>
        public List<ObjectKey> Keys { get; }

        public List<DeleteObjectData> DataObjects { get; }

        /// <summary>
        /// Distinct references of the server-bound objects; OnDeleting looks each one up in the
        /// server result to update its orders.
        /// </summary>
        public HashSet<Reference> References { get; } = new HashSet<Reference>();

        #endregion

        #region Methods

        /// <summary>
        /// The nullable result of ProcessDeleting picks the case. False drops the object. True
        /// raises Deleting and, unless that cancels, queues the key for the server. Null records
        /// the object locally with no server key.
        /// </summary>
        public void PrepareDeleting(ReferenceObject referenceObject)
        {
            referenceObject.ValidateDelete(true);

            var processDeleting = referenceObject.ProcessDeleting(true, out bool added);
            ObjectKey key = new ObjectKey(referenceObject.Reference.Id, referenceObject.Id);

            bool toServer = false;

            if (processDeleting == false)
                return;

            if (processDeleting == true)
            {
                if (!referenceObject.RaiseDeleting())
                    return;

                toServer = true;
                Keys.Add(key);

                References.Add(referenceObject.Reference);
            }

            DataObjects.Add(new DeleteObjectData(referenceObject, added, toServer));

            referenceObject.PacketSet = this;

            ClassObject @class = referenceObject.Class;
            // Example: two objects of class A and one of class B call
            // ContainsLinkedCharacteristicsGroups twice, once per class.
            if (!_supportCharacteristics.ContainsKey(@class))
            {
				bool containsLinkedCharacteristicsGroups = CharacteristicReference.ContainsLinkedCharacteristicsGroups(@class);

				_supportCharacteristics[@class] = containsLinkedCharacteristicsGroups;
				_containsSupportCharacteristics |= containsLinkedCharacteristicsGroups;
			}
        }

        /// <summary>
        /// When any key is queued, referenceObjects must be non-empty, because the first object's
        /// connection is used for the whole key list. Characteristics are cleared and saved before
        /// the server delete call.
        /// </summary>
        public void Delete(ICollection<ReferenceObject> referenceObjects)
        {
            Dictionary<int, DeleteOperationResult> deleteResult = null;
            if (Keys.Count > 0)
            {
                if (_containsSupportCharacteristics)
                    DeleteCharacteristics(referenceObjects);

                deleteResult = referenceObjects.First().Reference.Connection.Server.DeleteObjects(Keys);
                Reference.UpdateLastRevisionNames(referenceObjects);
            }

            // Runs even when nothing went to the server, with a null result, so local-only objects
            // still get their post-delete steps.
            OnDeleting(deleteResult);
        }

        /// <summary>
        /// Same steps as Delete, awaited in the same order; the token reaches the characteristics
        /// pass, the server call and the revision-name update.
        /// </summary>
        public async ValueTask DeleteAsync(ICollection<ReferenceObject> referenceObjects, CancellationToken token)
        {
            Dictionary<int, DeleteOperationResult> deleteResult = null;
            if (Keys.Count > 0)
            {
                if (_containsSupportCharacteristics)
                    await DeleteCharacteristicsAsync(referenceObjects, token).ConfigureAwait(false);

                deleteResult = await referenceObjects.First().Reference.Connection.Server.DeleteObjectsAsync(Keys, token).ConfigureAwait(false);
                await Reference.UpdateLastRevisionNamesAsync(referenceObjects, token).ConfigureAwait(false);
            }

            OnDeleting(deleteResult);
        }

        /// <summary>
        /// The result is keyed by reference id, not by object, so every object of one reference
        /// receives that reference's IsDeleted. An object whose reference id is absent keeps
        /// DeletedFromServer false.
        /// </summary>
        public void OnDeleting(Dictionary<int, DeleteOperationResult> deleteResult)
        {
            if (Keys.Count > 0)
            {
                // A null result is an error only when keys were sent; with no keys it is expected.
                if (deleteResult is null)
                    throw new ArgumentNullException(nameof(deleteResult));

                foreach (DeleteObjectData obj in DataObjects)
                {
                    if (deleteResult.TryGetValue(obj.Object.Reference.Id, out DeleteOperationResult data))
                    {
                        obj.DeletedFromServer = data.IsDeleted;
                    }
                }
            }

            // Every object gets BeginPostDeleting before any order update or EndPostDeleting. Only
            // server-bound objects have their base IsDeleted overwritten.
            foreach (DeleteObjectData data in DataObjects)
            {
                if (data.ToServer)
                {
                    data.Object._baseObject.IsDeleted = data.DeletedFromServer;
                }

                data.Object.BeginPostDeleting(true, data.Added);
            }

            if (deleteResult != null)
            {
                foreach (Reference reference in References)
                {
                    if (deleteResult.TryGetValue(reference.Id, out DeleteOperationResult data))
                    {
                        reference.UpdateOrders(data);
                    }
                }
            }

            // EndPostDeleting runs for all objects inside a ReferenceObjectPacketSet built over
            // the same objects, which is disposed when the loop ends.
            using (var set = new ReferenceObjectPacketSet(DataObjects.Select((DeleteObjectData obj) => obj.Object), DataObjects.Count))
            {
                foreach (DeleteObjectData data in DataObjects)
                {
                    data.Object.EndPostDeleting(data.Added, data.DeletedFromServer);
                }
            }
        }

        /// <summary>
        /// Example: with the cache {A: true, B: false} and objects a1, a2 of A and b1 of B, only a1
        /// and a2 are cleared. All changes go into one save set, committed by a single EndChanges.
        /// Objects are matched by class Id, not by the cached ClassObject instance.
        /// </summary>
        private void DeleteCharacteristics(ICollection<ReferenceObject> referenceObjects)
        {
            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                foreach (ClassObject supportCharacteristics in _supportCharacteristics.Where((KeyValuePair<ClassObject, bool> sc) => sc.Value).Select((KeyValuePair<ClassObject, bool> sc) => sc.Key))
                {
                    var deletingReferenceObjects = referenceObjects.Where((ReferenceObject o) => o.Class.Id == supportCharacteristics.Id);
                    List<ReferenceObject> ownerObjects = new List<ReferenceObject>();
                    ownerObjects.AddRange(deletingReferenceObjects);
                    CharacteristicReference.ClearLinkedCharacteristics(ownerObjects, saveSet);
                }

                saveSet.EndChanges();
            }
        }

        private async ValueTask DeleteCharacteristicsAsync(ICollection<ReferenceObject> referenceObjects, CancellationToken token)
        {
            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                foreach (ClassObject supportCharacteristics in _supportCharacteristics.Where((KeyValuePair<ClassObject, bool> sc) => sc.Value).Select((KeyValuePair<ClassObject, bool> sc) => sc.Key))
                {
                    var deletingReferenceObjects = referenceObjects.Where((ReferenceObject o) => o.Class.Id == supportCharacteristics.Id);
                    List<ReferenceObject> ownerObjects = new List<ReferenceObject>();
                    ownerObjects.AddRange(deletingReferenceObjects);
                    await CharacteristicReference.ClearLinkedCharacteristicsAsync(ownerObjects, saveSet, token).ConfigureAwait(false);
                }

                await saveSet.EndChangesAsync(token).ConfigureAwait(false);
            }
        }

        public override int Count => DataObjects.Count;

        public override bool IsReadOnly => false;

        /// <summary>
        /// Objects enter only through PrepareDeleting, so the collection interface's Add is not
        /// supported.
        /// </summary>
        public override void Add(ReferenceObject desktopObject)
        {
            throw new NotSupportedException();
        }

        public override ValueTask AddAsync(ReferenceObject desktopObject, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public override bool Contains(ReferenceObject desktopObject)
        {
            return desktopObject is not null && DataObjects.Select((DeleteObjectData obj) => obj.Object).Contains(desktopObject);
        }

        public override void CopyTo(ReferenceObject[] array, int arrayIndex)
        {
            DataObjects.Select((DeleteObjectData obj) => obj.Object).ToArray().CopyTo(array, arrayIndex);
        }

        public override IEnumerator<ReferenceObject> GetEnumerator()
        {
            return DataObjects.Select(obj => obj.Object).GetEnumerator();
        }

        /// <summary>
        /// Only DataObjects is emptied here; Keys and References keep their entries.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (ReferenceObject @object in DataObjects.Select((DeleteObjectData obj) => obj.Object))
            {
                @object.PacketSet = null;
            }

            DataObjects.Clear();
        }
        #endregion
    }

}
