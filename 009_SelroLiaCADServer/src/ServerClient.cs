/*
 * WCF duplex client for the IServer contract. Its only addition is making the protected Channel
 * public, so ServerService can hand it to ServerProxy.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using SelroLia.CAD.Server.Contract;

namespace SelroLia.CAD.Server
{
    class ServerClient : DuplexClientBase<IServer>
    {
        public ServerClient( InstanceContext callbackInstance, ServiceEndpoint endpoint )
            : base( callbackInstance, endpoint )
        { }

        public IServer Channel
        {
            // The returned channel also implements ICommunicationObject, which ServerProxy relies
            // on to read its state.
            get { return base.Channel; }
        }
    }
}
