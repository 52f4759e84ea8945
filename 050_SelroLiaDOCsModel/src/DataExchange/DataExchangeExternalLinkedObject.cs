/*
 * Immutable id, Guid and path triple created inside the assembly. ToString gives "[Id:Guid] Path",
 * the same shape DataExchangeNameObject uses, although this type does not derive from it.
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeExternalLinkedObject
    {
        internal DataExchangeExternalLinkedObject(int id, Guid guid, string path)
        {
            Id = id;
            Guid = guid;
            Path = path;
        }

        public int Id { get; }

        public Guid Guid { get; }

        public string Path { get; }

        public override string ToString()
        {
            return string.Format("[{0}:{1}] {2}", Id, Guid, Path);
        }
    }
}
