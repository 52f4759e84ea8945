/*
 * Named catalog folder with a parent id, a type, icon bytes, a custom-icon flag, property and
 * filter strings, and a parameter search folder. Because it implements
 * IDataExchangeObjectWithIcon, GetIconImage can turn its Icon bytes into an image. Object ids are
 * added through GetObjects and read through the live Objects view.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeCatalogFolder : DataExchangeNameObject, IDataExchangeObjectWithIcon
    {
        private readonly List<int> _objects = new List<int>();

        internal DataExchangeCatalogFolder()
        {
            Objects = _objects.AsReadOnly();
        }

        public int ParentId { get; internal set; }

        public string Type { get; internal set; }

        public byte[] Icon { get; internal set; }

        public bool CustomIcon { get; internal set; }

        public string Properties { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> Objects { get; }

        public string Filter { get; internal set; }

        public string ParameterSearchFolder { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetObjects() => _objects;
    }
}
