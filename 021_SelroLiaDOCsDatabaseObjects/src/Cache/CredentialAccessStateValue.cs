/*
 * Holds one cached credential access record: the six identifiers and the end date that tie a
 * credential to an object, access group and acting user. It is kept in hash sets, so it compares
 * by value. Equality and hashing use all six properties, so two records built from the same data
 * count as one set entry.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public sealed class CredentialAccessStateValue
    {
        public Int32 ReferenceId { get; set; }
        public Int32 ObjectId { get; set; }
        public Int32 AccessGroupId { get; set; }
        public Int32 OnBehalfOf { get; set; }
        public Int32 CredentialId { get; set; }
        public DateTime EndDate { get; set; }

        public CredentialAccessStateValue()
        {
        }

        public CredentialAccessStateValue(Int32 referenceId, Int32 objectId, Int32 accessGroupId, Int32 onBehalfOf, Int32 credentialId, DateTime endDate)
        {
            ReferenceId = referenceId;
            ObjectId = objectId;
            AccessGroupId = accessGroupId;
            OnBehalfOf = onBehalfOf;
            CredentialId = credentialId;
            EndDate = endDate;
        }

        /// <summary>
        /// Two records are equal only when both are this type and all six properties match,
        /// including the exact EndDate value.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            var other = obj as CredentialAccessStateValue;
            return other != null
                && other.ReferenceId == ReferenceId
                && other.ObjectId == ObjectId
                && other.AccessGroupId == AccessGroupId
                && other.OnBehalfOf == OnBehalfOf
                && other.CredentialId == CredentialId
                && other.EndDate == EndDate;
        }

        /// <summary>
        /// Each id is shifted a different distance before the XOR so that equal ids in different
        /// fields do not cancel out. Bits shifted past bit 31 are dropped. For example, ReferenceId
        /// 1 contributes 1 &lt;&lt; 26 = 67108864, while ReferenceId 64 shifts entirely out and
        /// contributes 0. Equal records still always hash equally.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return ReferenceId.GetHashCode() << 26
                ^ (ObjectId.GetHashCode() << 22)
                ^ (AccessGroupId.GetHashCode() << 18)
                ^ (OnBehalfOf.GetHashCode() << 14)
                ^ (CredentialId.GetHashCode() << 8)
                ^ EndDate.GetHashCode();
        }
        
        public override String ToString()
        {
            return $"Reference id: {ReferenceId}, object id: {ObjectId}, access  group id: {AccessGroupId}, on behalf of: {OnBehalfOf}, credential ID: {CredentialId}, end date: {EndDate}";
        }
    }
}
