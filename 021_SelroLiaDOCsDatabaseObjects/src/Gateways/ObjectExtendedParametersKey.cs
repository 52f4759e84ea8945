/*
 * Immutable key for one object version under one client view, compared by value over all three
 * integers so it can key dictionaries.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class ObjectExtendedParametersKey
    {
        public ObjectExtendedParametersKey(int objectId, int objectVersionId, int clientViewId)
        {
            ObjectId = objectId;
            // The constructor's objectVersionId argument is stored as ObjectVersion.
            ObjectVersion = objectVersionId;
            ClientViewId = clientViewId;
        }

        public int ObjectId { get; }

        public int ObjectVersion { get; }

        public int ClientViewId { get; }

        public override bool Equals(object obj)
        {
            if (obj is ObjectExtendedParametersKey key)
            {
                return key.ObjectId == ObjectId
                    && key.ObjectVersion == ObjectVersion
                    && key.ClientViewId == ClientViewId;
            }

            // Any other object, including null, falls back to reference equality and so is not
            // equal.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Shifts spread the fields apart: object 1, version 2, client view 3 gives 256 ^ 48 ^
            // 2 = 306. Colliding keys are still told apart by Equals.
            return (ObjectId.GetHashCode() << 8) ^ (ClientViewId.GetHashCode() << 4) ^ ObjectVersion.GetHashCode();
        }
    }
}
