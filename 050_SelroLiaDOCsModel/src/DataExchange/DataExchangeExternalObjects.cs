/*
 * Base class for data exchange sections that carry three int-to-Guid maps for externally linked
 * groups, parameters and classes; DataExchangeClasses is one such section. The loader fills the
 * mutable dictionaries through the internal accessors. Public readers see them through
 * ReadOnlyDictionary wrappers created once in the constructor, and these wrap rather than copy, so
 * entries added later are visible through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public abstract class DataExchangeExternalObjects : DataExchangeReferenceHeader
    {
        private readonly Dictionary<int, Guid> _externalLinkedGroups = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _externalLinkedParameters = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _externalLinkedClasses = new Dictionary<int, Guid>();

        protected DataExchangeExternalObjects(DataExchangeFile file)
            : base(file)
        {
            this.ExternalLinkedGroups = new ReadOnlyDictionary<int, Guid>(_externalLinkedGroups);
            this.ExternalLinkedParameters = new ReadOnlyDictionary<int, Guid>(_externalLinkedParameters);
            this.ExternalLinkedClasses = new ReadOnlyDictionary<int, Guid>(_externalLinkedClasses);
        }

        public ReadOnlyDictionary<int, Guid> ExternalLinkedGroups { get; }

        public ReadOnlyDictionary<int, Guid> ExternalLinkedParameters { get; }

        public ReadOnlyDictionary<int, Guid> ExternalLinkedClasses { get; }

        /// <summary>
        /// Returns the backing dictionary itself, so writes through it are what
        /// ExternalLinkedGroups shows.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalLinkedGroups()
        {
            return _externalLinkedGroups;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalLinkedParameters()
        {
            return _externalLinkedParameters;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalLinkedClasses()
        {
            return _externalLinkedClasses;
        }
    }
}
