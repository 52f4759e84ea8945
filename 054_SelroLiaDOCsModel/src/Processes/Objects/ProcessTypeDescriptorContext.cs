/*
 * Supplies a minimal ITypeDescriptorContext whose only content is a required ServerConnection,
 * exposed both as Connection and as Instance, so a type converter or editor that receives the
 * context can reach the server. Container, PropertyDescriptor and GetService all return null.
 * OnComponentChanged does nothing, and OnComponentChanging returns true, which permits the change.
 */
using System;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class ProcessTypeDescriptorContext : ITypeDescriptorContext
    {
        public ProcessTypeDescriptorContext(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ServerConnection Connection { get; }

        public IContainer Container
        {
            get
            {
                return null;
            }
        }

        public object Instance
        {
            get
            {
                return Connection;
            }
        }

        public PropertyDescriptor PropertyDescriptor
        {
            get
            {
                return null;
            }
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        public void OnComponentChanged()
        {

        }

        public bool OnComponentChanging()
        {
            return true;
        }
    }
}
