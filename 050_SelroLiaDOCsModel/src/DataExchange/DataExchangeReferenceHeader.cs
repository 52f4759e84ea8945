/*
 * Base for the data exchange reference classes: it binds each instance to a non-null owning file,
 * holds the Guid, caption and description that only the assembly can set, and formats every
 * derived instance as "[guid] caption".
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public abstract class DataExchangeReferenceHeader
    {
        protected DataExchangeReferenceHeader( DataExchangeFile file )
        {
            File = file ?? throw new ArgumentNullException( nameof( file ) );
        }

        public DataExchangeFile File { get; }
        public Guid Guid { get; internal set; }
        public string Caption { get; internal set; }
        public string Description { get; internal set; }

        public sealed override string ToString()
        {
            return string.Format( "[{0}] {1}", Guid, Caption );
        }
    }
}
