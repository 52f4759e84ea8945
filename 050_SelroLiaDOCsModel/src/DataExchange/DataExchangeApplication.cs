/*
 * Named application entry with a description, an event-service flag, a file object Guid and a
 * configuration use type. Its configuration Guids sit in a private list exposed read-only through
 * Configurations. Code in the assembly adds to that list through GetConfigurations, and the view
 * reflects those additions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeApplication : DataExchangeNameObject
    {
        private readonly List<Guid> _configurations = new List<Guid>();

        internal DataExchangeApplication()
        {
            Configurations = _configurations.AsReadOnly();
        }

        public string Description { get; internal set; }

        public bool EventServiceApplication { get; internal set; }

        public Guid FileObjectId { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> Configurations { get; }

        public ConfigurationUseType ConfigurationUseType { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetConfigurations() => _configurations;
    }
}
