/*
 * Desktop object adding a group id, a prototype flag, a system type, applicability conditions,
 * signatures, linked objects and a path of hierarchy link Guids. Signatures and the path live in
 * private lists published as read-only views, filled through GetSignatures and
 * GetInstanceObjectHierarchyLinksPath. LinkedObjects, like the inherited link maps, has no default
 * value and is assigned by assembly code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeObject : DataExchangeDesktopObject
    {
        private readonly List<DataExchangeSignature> _signatures = new List<DataExchangeSignature>();
        private readonly List<Guid> _instanceObjectHierarchyLinksPath = new List<Guid>();

        internal DataExchangeObject() : base()
        {
            Signatures = _signatures.AsReadOnly();
            InstanceObjectHierarchyLinksPath = _instanceObjectHierarchyLinksPath.AsReadOnly();
        }

        public int GroupId { get; internal set; }

        // link parameterId, objects
        public System.Collections.ObjectModel.ReadOnlyDictionary<int, System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeObject>> LinkedObjects { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeSignature> Signatures { get; }

        public bool IsPrototype { get; internal set; }

        public SystemObjectType SystemType { get; internal set; }

        public string ApplicabilityConditions { get; internal set; }

        /// <summary>
        /// Kept in the order the Guids are appended through GetInstanceObjectHierarchyLinksPath.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> InstanceObjectHierarchyLinksPath { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeSignature> GetSignatures() => _signatures;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetInstanceObjectHierarchyLinksPath() => _instanceObjectHierarchyLinksPath;
    }
}
