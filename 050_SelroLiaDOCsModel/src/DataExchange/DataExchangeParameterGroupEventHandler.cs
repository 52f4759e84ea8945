/*
 * Describes one event handler record: the group, class and event ids it is bound to, the handler
 * Guid and entry point, priority, client-only and disabled flags, and a byte payload. ToString
 * shows only the handler Guid.
 */
using System;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeParameterGroupEventHandler
    {
        internal DataExchangeParameterGroupEventHandler()
        {
        }

        public int GroupId { get; internal set; }

        public int ClassId { get; internal set; }

        public string Type { get; internal set; }

        public int EventId { get; internal set; }

        public Guid HandlerId { get; internal set; }

        public string EntryPoint { get; internal set; }

        public int Priority { get; internal set; }

        public bool RunOnlyOnClient { get; internal set; }

        public bool Disabled { get; internal set; }

        public byte[] Data { get; internal set; }

        public override string ToString()
        {
            return HandlerId.ToString();
        }
    }
}
