/*
 * Reads the caller's address from the remote endpoint property of the incoming message. It returns
 * an empty string when that property is missing or of another type.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SelroLia.DOCs.WCFExtensions.Extensions
{
	public static class OperationContextExtension
	{
		public static string GetClientAddress(this OperationContext operationContext)
		{
			// A null context throws rather than returning an empty string.
			if (operationContext == null)
				throw new ArgumentNullException("operationContext");

			if (operationContext.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out object remoteEndpointMessageProperty))
			{
				var remoteEndpointMessageProperty1 = remoteEndpointMessageProperty as RemoteEndpointMessageProperty;
				if (remoteEndpointMessageProperty1 != null)
					return remoteEndpointMessageProperty1.Address;
			}

			return String.Empty;
		}
	}
}
