/*
 * Container for dialogs and dialog pages, each held in a private list exposed as a read-only view
 * and filled by assembly code through GetDialogs and GetPages.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeDialogData
    {
        private readonly List<DataExchangeDialog> _dialogs = new List<DataExchangeDialog>();
        private readonly List<DataExchangeDialogPage> _pages = new List<DataExchangeDialogPage>();

        internal DataExchangeDialogData()
        {
            Dialogs = _dialogs.AsReadOnly();
            Pages = _pages.AsReadOnly();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeDialog> Dialogs { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeDialogPage> Pages { get; }

        public override string ToString()
        {
            // Counts are read through the views, so they match the backing lists at call time; for
            // example, two dialogs and five pages give "Dialogs:2 Pages:5".
            return string.Format("Dialogs:{0} Pages:{1}", Dialogs.Count, Pages.Count);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeDialog> GetDialogs() => _dialogs;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeDialogPage> GetPages() => _pages;
    }
}
