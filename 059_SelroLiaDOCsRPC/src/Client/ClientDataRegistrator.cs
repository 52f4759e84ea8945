/*
 * Supplies the serializer preparation steps for client-side data types; the list holds one step,
 * for NotifyMessage, which calls Prepare<T> on the manager passed to it.
 */
using System;

using JetBrains.Annotations;

using SelroLia.DOCs.Common.Communication;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.RPC.Discovery;

namespace SelroLia.DOCs.RPC.Client
{
	[UsedImplicitly]
	public sealed class ClientDataRegistrator : IClientDataRegistrator
	{
		public Action<IDataSerializerPrepareManager>[] Register()
		{
			return new[] { Register<NotifyMessage>() };
		}

		private static Action<IDataSerializerPrepareManager> Register<T>()
		{
			return manager => manager.Prepare<T>();
		}
	}
}
