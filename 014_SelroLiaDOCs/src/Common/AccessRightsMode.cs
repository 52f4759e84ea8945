using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
    [Flags]
    [DataContract]
    public enum AccessRightsMode
    {
        /// <summary>
        ///     При обращении к верхнему объекту иерархии не происходит проверки его связей.
        /// </summary>
        [EnumMember] Disabled = 0,

        /// <summary>
        ///     Разрешено обращение к указанному объекту иерархии из любого другого объекта справочника.
        /// </summary>
        [EnumMember] AccessEnabled = 1,

        /// <summary>
        ///     При обращении к верхнему объекту иерархии параметры доступа наследуются от того объекта, который на него указывает.
        /// </summary>
        [EnumMember] FromAtoB = 2,

        /// <summary>
        ///     При обращении к нижнему объекту иерархии параметры доступа наследуются от родительского объекта.
        /// </summary>
        [EnumMember] FromBtoA = 4,

        /// <summary>
        ///     При обращении к верхнему объекту иерархии параметры доступа наследуются от того объекта, который на него указывает,
        ///     а при обращении к нижнему объекту иерархии параметры доступа наследуются от родительского объекта.
        /// </summary>
        [EnumMember] BiDirectional = FromAtoB | FromBtoA,
        /// <summary>
        /// WithParents has its own bit (8), so it combines with either direction or with
        /// AccessEnabled.
        /// </summary>
        [EnumMember] WithParents = 8,
        /// <summary>
        /// Full is 2 | 1 | 8 = 11. It includes FromAtoB but not FromBtoA (4), so Full does not
        /// contain BiDirectional (6).
        /// </summary>
        [EnumMember] Full = FromAtoB | AccessEnabled | WithParents,

        /// <summary>
        /// Server-side reading: the query gets the view access terms of the current user. Its own
        /// bit (16), above the hierarchy bits, so stored hierarchy modes never carry it.
        /// </summary>
        [EnumMember] Enabled = 16,

        /// <summary>
        /// Server-side reading: read rights are checked on each object read by key (32).
        /// </summary>
        [EnumMember] ReadObjects = 32,

        /// <summary>
        /// Reading with every access check: view terms and read rights of objects.
        /// </summary>
        [EnumMember] Read = Enabled | ReadObjects,

        /// <summary>
        /// The full check that a group's CheckAccess flags ask for (both bits); the default of the
        /// gateways' GetRecord and GetRecords.
        /// </summary>
        [EnumMember] CheckRights = Enabled | ReadObjects
    }
}
