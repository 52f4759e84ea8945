/*
 * Holds the dialog data of a data exchange reference in a private list; internal code fills it
 * through GetDialogData, and the public DialogData property is a read-only view over that same
 * list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReferenceDialogs : DataExchangeExternalObjects
    {
        private readonly List<DataExchangeDialogData> _dialogData = new List<DataExchangeDialogData>();

        internal DataExchangeReferenceDialogs( DataExchangeFile file ) : base( file )
        {
            DialogData = _dialogData.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeDialogData> DialogData { get; }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeDialogData> GetDialogData()
        {
            return _dialogData;
        }
    }
}
