/*
 * Holds the external linked objects of a data exchange file: internal code fills the list returned
 * by GetObjects, and public callers read that same list through the read-only Objects view made in
 * the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeExternalLinkedObjects : DataExchangeReferenceHeader
    {
        private readonly List<DataExchangeExternalLinkedObject> _objects = new List<DataExchangeExternalLinkedObject>();

        internal DataExchangeExternalLinkedObjects(DataExchangeFile file)
            : base(file)
        {
            this.Objects = _objects.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeExternalLinkedObject> Objects { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeExternalLinkedObject> GetObjects()
        {
            return _objects;
        }
    }
}
