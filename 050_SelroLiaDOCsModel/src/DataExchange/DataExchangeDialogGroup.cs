/*
 * Named dialog group with a comment, icon bytes, the owning dialog id and a generated-for group
 * id. It lists dialog page ids through a read-only view over a list filled via GetDialogPages. Its
 * Icon can be turned into an image through GetIconImage.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeDialogGroup : DataExchangeNameObject, IDataExchangeObjectWithIcon
    {
        private readonly List<int> _dialogPages = new List<int>();

        internal DataExchangeDialogGroup()
        {
            DialogPages = _dialogPages.AsReadOnly();
        }

        public string Comment { get; internal set; }

        public byte[] Icon { get; internal set; }

        public int DialogId { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> DialogPages { get; }

        public int GeneratedForGroupId { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetDialogPages() => _dialogPages;
    }
}
