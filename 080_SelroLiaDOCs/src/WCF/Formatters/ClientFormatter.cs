/*
 * Abstract factory for service clients of type T. Its static constructor runs once per T, builds a
 * generated formatter and stores it in Default, falling back to an error formatter.
 */
using System;
using System.ServiceModel.Channels;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Formatters
{
    public abstract class ClientFormatter<T>
        where T : ServiceClient
    {
        static ClientFormatter()
        {
            object result;

            try
            {
                result = ClientFormatterResolver.GetBuiltinFormatter<T>();
            }
            catch(Exception e)
            {
                // A build failure is kept here, so it surfaces when Create is called rather than
                // when the type loads.
                result = new ErrorClientFormatter<T>(e);
            }

            Default = (ClientFormatter<T>)result;
        }


        public ClientFormatter()
        {
        }


        public static ClientFormatter<T> Default
        {
            get;
        }


        public abstract T Create(ClientSettings settings, Binding binding, System.ServiceModel.EndpointAddress remoteAddress);
    }
}
