/*
 * One entry of a parameter's list values: a Guid, a name, its value as a string and an optional
 * icon. ToString renders "[guid] name".
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeParameterListValue : IDataExchangeObjectWithIcon
    {
        internal DataExchangeParameterListValue()
        {
        }

        public Guid Guid { get; internal set; }

        public string Name { get; internal set; }

        public string Value { get; internal set; }

        public byte[] Icon { get; internal set; }

        public override string ToString()
        {
            return string.Format("[{0}] {1}", Guid, Name);
        }
    }
}
