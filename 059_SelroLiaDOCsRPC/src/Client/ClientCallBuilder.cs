/*
 * Fills a call context with client, method name and mode before a call. Prepare marks a plain
 * operation and PrepareInitiate an initiate call; both are hidden from editors.
 */
using System.ComponentModel;

using JetBrains.Annotations;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class ClientCallBuilder
	{
		[ContractAnnotation("context: null => notnull")]
		public static ClientCallContext Prepare(ClientCallContext context, ServiceClient client, string methodName)
		{
			// A null context is replaced by a new one, so the result is never null, as the
			// contract annotation states. A passed context is changed in place and returned as the
			// same object.
			if (context == null)
			{
				context = new ClientCallContext();
			}

			context.Client = client;
			context.MethodName = methodName;
			context.Mode = ClientCallMode.Operation;

			return context;
		}

		[ContractAnnotation("context: null => notnull")]
		public static ClientCallContext PrepareInitiate(ClientCallContext context, ServiceClient client, string methodName)
		{
			if (context == null)
			{
				context = new ClientCallContext();
			}

			context.Client = client;
			context.MethodName = methodName;
			context.Mode = ClientCallMode.Initiate;

			return context;
		}
	}
}
