/*
 * Adjusts WCF bindings in place. OnCreateBindingElements swaps the message encoder element in a
 * binding's element collection for a DOCsMessageEncodingBindingElement that carries the
 * IDOCsBinding. The Optimize overloads, one per standard binding type, raise message size limits,
 * buffer sizes and reader quotas to their maximums and stretch idle or receive timeouts. Each
 * overload hands the shared quota changes to the private XmlDictionaryReaderQuotas helper.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.WCFExtensions
{
	public static class BindingExtensions
	{
		/// <summary>
		/// Changes and returns the same collection it was given. Only the first encoding element is
		/// wrapped, and a collection without one comes back unchanged.
		/// </summary>
		internal static BindingElementCollection OnCreateBindingElements(this Bindings.IDOCsBinding binding, BindingElementCollection result)
		{
			for (int i = 0; i < result.Count; i++)
			{
				if (result[i] is MessageEncodingBindingElement messageEncodingBindingElement)
				{
					result[i] = new DOCsMessageEncodingBindingElement(binding, messageEncodingBindingElement);
					break;
				}
			}
			return result;
		}

		public static void Optimize(this BasicHttpBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			// Both limits get the same value, because buffered transfer in WCF requires
			// MaxBufferSize to equal MaxReceivedMessageSize.
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		public static void Optimize(this NetTcpBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			// TimeSpan.MaxValue keeps an idle reliable session from timing out.
			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
			binding.MaxConnections = 3000;
			binding.PortSharingEnabled = false;
			binding.ListenBacklog = int.MaxValue;
			binding.MaxBufferPoolSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		public static void Optimize(this WSHttpBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		public static void Optimize(this WSDualHttpBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		public static void Optimize(this WebHttpBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			binding.MaxReceivedMessageSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		public static void Optimize(this NetNamedPipeBinding binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));

			// Unlike the other overloads, this one lifts the receive timeout rather than a
			// reliable-session inactivity timeout.
			binding.ReceiveTimeout = TimeSpan.MaxValue;
			binding.MaxBufferPoolSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			binding.MaxReceivedMessageSize = int.MaxValue;
			Optimize(binding.ReaderQuotas);
		}

		/// <summary>
		/// Has no null check, since callers pass the binding's own ReaderQuotas object.
		/// </summary>
		private static void Optimize(XmlDictionaryReaderQuotas readerQuotas)
		{
			readerQuotas.MaxArrayLength = int.MaxValue;
			readerQuotas.MaxBytesPerRead = int.MaxValue;
			readerQuotas.MaxStringContentLength = int.MaxValue;
		}
	}
}
