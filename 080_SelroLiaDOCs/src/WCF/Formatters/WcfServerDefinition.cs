using System;

using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// What a WCF host needs for a service: the type WCF instantiates and the contract interface
    /// its endpoints expose.
    /// </summary>
    public sealed class WcfServerDefinition
    {
        public WcfServerDefinition(Type type, Type @interface)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
            Interface = @interface ?? throw new ArgumentNullException(nameof(@interface));
        }

        /// <summary>
        /// A plain WCF service: its own type and contract.
        /// </summary>
        public WcfServerDefinition(WcfServiceConfiguration configuration)
            : this(configuration?.ServiceType ?? throw new ArgumentNullException(nameof(configuration)), configuration.InterfaceType)
        {
        }

        public Type Type { get; }

        public Type Interface { get; }
    }
}
