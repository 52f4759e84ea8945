/*
 * Gives each ServiceClient type T one shared formatter that creates clients from ClientSettings.
 */
using System;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Formatters
{
	public abstract class ClientFormatter<T> where T : ServiceClient
	{
		public static ClientFormatter<T> Default { get; }

		/// <summary>
		/// Runs once per closed T. If building the formatter throws, an ErrorClientFormatter keeps
		/// the exception so the failure surfaces when Create is called.
		/// </summary>
		static ClientFormatter()
		{
			object formatter;
			try
			{
				formatter = ClientFormatterResolver.GetBuiltinFormatter<T>();
			}
			catch (Exception e)
			{
				formatter = new ErrorClientFormatter<T>(e);
			}

			Default = (ClientFormatter<T>)formatter;
		}

		public abstract T Create(ClientSettings settings);
	}
}
