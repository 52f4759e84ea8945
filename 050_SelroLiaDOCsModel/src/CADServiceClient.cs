/*
 * Declares a callback delegate that receives a FaultType with its FaultException, and a WCF client
 * for ICADService whose constructors only forward their arguments to ClientBase.
 */
using System.ServiceModel;
using SelroLia.DOCs.Model.FilePreview.Contract;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model
{
	internal delegate void FaultTypeCallback(FaultType type, FaultException e);
}

namespace SelroLia.DOCs.Model.FilePreview.Service
{
	internal class CADServiceClient : ClientBase<ICADService>
	{
		public CADServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
			: base(callbackInstance, binding, remoteAddress)
		{
		}

		public CADServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// Re-exposes the protected ClientBase.Channel so callers can invoke operations directly.
		/// </summary>
		public ICADService Channel
		{
			get { return base.Channel; }
		}
	}
}
