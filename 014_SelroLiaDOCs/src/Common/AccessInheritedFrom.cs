/*
 * Names the kinds of source an access right is inherited from, as a data contract whose members
 * are serialized by name, so renaming a member changes what is sent and read back. Own is zero and
 * is what an unset value reads as. Members 0 to 11 carry a resource description key; members 12 to
 * 24 carry only EnumMember and have no key.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Values are written out and run without gaps from 0 to 24, so a new kind takes 25; giving it
    /// a number already in use would make it an alias of that member.
    /// </summary>
    [DataContract]
    [ResourceDescription("AccessInheritedFrom")]
    public enum AccessInheritedFrom
    {
        [EnumMember, ResourceDescription("AccessInheritedFrom_Own")]
        Own = 0,

        [EnumMember, ResourceDescription("AccessInheritedFrom_Reference")]
        Reference = 1,

        [EnumMember, ResourceDescription("AccessInheritedFrom_LinkedObjectStage")]
        LinkedObjectStage = 2,

        [EnumMember, ResourceDescription("AccessInheritedFrom_LinkedObject")]
        LinkedObject = 3,

        [EnumMember, ResourceDescription("AccessInheritedFrom_Owner")]
        Owner = 4,

        [EnumMember, ResourceDescription("AccessInheritedFrom_LinkedOwners")]
        LinkedOwners = 5,

        [EnumMember, ResourceDescription("AccessInheritedFrom_Object")]
        Object = 6,

        [EnumMember, ResourceDescription("AccessInheritedFrom_ParentObjects")]
        ParentObjects = 7,

        /// <summary>
        /// The member is Stage but its resource key ends in Stages, so a key built from the member
        /// name, AccessInheritedFrom_Stage, is not the one given here.
        /// </summary>
        [EnumMember, ResourceDescription("AccessInheritedFrom_Stages")]
        Stage = 8,

        [EnumMember, ResourceDescription("AccessInheritedFrom_LinkedObjectReference")]
        LinkedObjectReference = 9,

        [EnumMember, ResourceDescription("AccessInheritedFrom_Credentials")]
        Credentials = 10,

        [EnumMember, ResourceDescription("AccessInheritedFrom_Link")]
        Link = 11,

        // The kinds that AccessObject.CalculateInheritedFrom (016) tells apart.
        [EnumMember]
        SelfReferenceOrItem = 12,

        [EnumMember]
        Reference_ByObject = 13,

        [EnumMember]
        Reference_ToOwn = 14,

        [EnumMember]
        ReferenceObject_ToOwn = 15,

        [EnumMember]
        ReferenceObject_ByObject = 16,

        [EnumMember]
        ReferenceAndObject = 17,

        [EnumMember]
        ObjectLink = 18,

        // The kinds the client's rights editor (050 AccessInfo) tells apart and keeps read-only.
        [EnumMember]
        StageTransition = 19,

        [EnumMember]
        AutomaticInheritance = 20,

        [EnumMember]
        SubjectField = 21,

        [EnumMember]
        InheritedParameter = 22,

        [EnumMember]
        StageRoles = 23,

        [EnumMember]
        Role = 24
    }
}
