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
        [EnumMember] Full = FromAtoB | AccessEnabled | WithParents
    }
}
