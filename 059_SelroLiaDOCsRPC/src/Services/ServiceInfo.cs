/*
 * Immutable identity of a service: namespace, name, instance mode and transfer mode, with
 * TransferMode.Default when none is passed.
 */
using System;

namespace SelroLia.DOCs.RPC.Services
{
    public sealed class ServiceInfo
    {
        public ServiceInfo(
            String serviceNamespace,
            String name,
            InstanceMode instanceMode,
            TransferMode transfer = TransferMode.Default)
        {
            // A null or empty namespace or name throws ArgumentNullException. One containing a
            // space character throws InvalidOperationException with the text as its message, so
            // "My Service" fails, while other whitespace such as a tab is not checked.
            if (String.IsNullOrEmpty(serviceNamespace))
                throw new ArgumentNullException(nameof(serviceNamespace));
            if (serviceNamespace.IndexOf(' ') > -1)
                throw new InvalidOperationException(serviceNamespace);
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (name.IndexOf(' ') > -1)
                throw new InvalidOperationException(name);

            this.Namespace = serviceNamespace;
            this.Name = name;
            this.InstanceMode = instanceMode;
            this.TransferMode = transfer;
        }

        public String Namespace { get; }
        public String Name { get; }

        public InstanceMode InstanceMode { get; }
        public TransferMode TransferMode { get; }

        public override String ToString()
        {
            return this.Name;
        }
    }
}
