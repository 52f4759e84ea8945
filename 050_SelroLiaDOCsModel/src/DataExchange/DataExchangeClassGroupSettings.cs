/*
 * Settings record tying a Guid to a class id and a group id, with a string payload in Data.
 * ToString prints only the Guid.
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeClassGroupSettings
    {
        internal DataExchangeClassGroupSettings()
        {
        }

		public Guid Guid { get; internal set; }

		public int ClassId { get; internal set; }

		public int GroupId { get; internal set; }

		public string Data { get; internal set; }

        public override string ToString()
        {
            return Guid.ToString();
        }
    }
}
