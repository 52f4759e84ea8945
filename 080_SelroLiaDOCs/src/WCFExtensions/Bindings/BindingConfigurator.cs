using System;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
	public static class BindingConfigurator
	{
		private const int DefaultMaxBufferSize = 512 * 1024 * 1024;


		#region Create Client Bindings

		public static DOCsNetTcpBinding CreateNetTcpStreamedBinding(SecurityMode securityMode)
		{
			return new DOCsNetTcpBinding(null, securityMode, TransferMode.Streamed)
			{
				MaxConnections = 1000,
				ListenBacklog = 1000,
				ReceiveTimeout = TimeSpan.FromHours(10),
				SendTimeout = TimeSpan.FromHours(10),
				MaxReceivedMessageSize = long.MaxValue,
			};
		}

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms789010.aspx
		/// </summary>
		public static DOCsNetTcpBinding CreateNetTcpStreamedBinding(ITrafficMeter trafficMeter, bool windowsAuthentication)
		{
			var result = new DOCsNetTcpBinding(trafficMeter, SecurityMode.Transport, TransferMode.Buffered);
			SetNetTcpStreamedBinding(result, windowsAuthentication);
			return result;
		}

		public static void SetNetTcpStreamedBinding(DOCsNetTcpBinding binding, bool windowsAuthentication)
		{
			// http://msdn.microsoft.com/en-us/library/ms789010.aspx

			// http://msdn.microsoft.com/en-us/library/system.servicemodel.transfermode%28v=vs.110%29.aspx
			//If the communication channel hosts a service that is configured for streamed communication and the communication channel is the recipient of a buffered message, an error results and an exception is thrown.
			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;

			binding.TransferMode = TransferMode.Streamed;

			binding.MaxReceivedMessageSize = long.MaxValue;
			binding.MaxBufferSize = StreamHelper.DefaultBufferSize;
			binding.SendTimeout = TimeSpan.FromHours(10);

			if (!windowsAuthentication)
				binding.Security.Mode = SecurityMode.None;
		}



		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms789010.aspx           
		/// </summary>
		public static NetTcpBinding CreateNetTcpStreamedRequestBinding(bool windowsAuthentication)
		{
			var result = new DOCsNetTcpBinding(null, SecurityMode.Transport, TransferMode.Buffered);
			SetNetTcpStreamedRequestBinding(result, windowsAuthentication);
			return result;
		}

		public static void SetNetTcpStreamedRequestBinding(DOCsNetTcpBinding binding, bool windowsAuthentication)
		{
			// http://msdn.microsoft.com/en-us/library/system.servicemodel.transfermode%28v=vs.110%29.aspx
			//If the communication channel hosts a service that is configured for streamed communication and the communication channel is the recipient of a buffered message, an error results and an exception is thrown.
			binding.MaxBufferSize = DefaultMaxBufferSize;
			binding.MaxReceivedMessageSize = 536870912L;
			binding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;
			binding.TransferMode = TransferMode.StreamedRequest;

			if (!windowsAuthentication)
				binding.Security.Mode = SecurityMode.None;
		}

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms789010.aspx           
		/// </summary>
		public static NetTcpBinding CreateNetTcpStreamedResponseBinding(bool windowsAuthentication)
		{
			var result = new DOCsNetTcpBinding(null, SecurityMode.Transport, TransferMode.Buffered);
			SetNetTcpStreamedResponseBinding(result, windowsAuthentication);
			return result;
		}

		public static void SetNetTcpStreamedResponseBinding(DOCsNetTcpBinding binding, bool windowsAuthentication)
		{
			// http://msdn.microsoft.com/en-us/library/system.servicemodel.transfermode%28v=vs.110%29.aspx
			//If the communication channel hosts a service that is configured for streamed communication and the communication channel is the recipient of a buffered message, an error results and an exception is thrown.
			binding.MaxBufferSize = DefaultMaxBufferSize;
			binding.MaxReceivedMessageSize = 536870912L;
			binding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;
			binding.TransferMode = TransferMode.StreamedResponse;

			if (!windowsAuthentication)
				binding.Security.Mode = SecurityMode.None;
		}


		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms789010.aspx           
		/// </summary>
		public static DOCsBasicHttpBinding CreateHttpStreamedBinding(ITrafficMeter trafficMeter)
		{
			var result = new DOCsBasicHttpBinding(trafficMeter, BasicHttpSecurityMode.None, TransferMode.Streamed);
			SetHttpStreamedBinding(result);
			return result;
		}

		public static void SetHttpStreamedBinding(DOCsBasicHttpBinding binding)
		{
			// http://msdn.microsoft.com/en-us/library/system.servicemodel.transfermode%28v=vs.110%29.aspx
			//If the communication channel hosts a service that is configured for streamed communication and the communication channel is the recipient of a buffered message, an error results and an exception is thrown.

			binding.TransferMode = TransferMode.Streamed;

			binding.MaxReceivedMessageSize = long.MaxValue;
			binding.MaxBufferSize = StreamHelper.DefaultBufferSize;
			binding.SendTimeout = TimeSpan.FromHours(10);
			binding.UseDefaultWebProxy = true;
		}

		#endregion

		public static NetTcpBinding CreateNetTcpBinding(bool windowsAuthentication, CompressionAlgorithm compression, DataSerializerAlgorithm dataSerializer)
		{
		    var result = new DOCsNetTcpBinding((ITrafficMeter)null, compression, dataSerializer, SecurityMode.Transport, TransferMode.Buffered);
		    SetNetTcpBinding(result, windowsAuthentication);
		    return result;
		}

		public static void SetNetTcpBinding(NetTcpBinding binding, bool windowsAuthentication)
		{
			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;

			binding.MaxBufferSize = DefaultMaxBufferSize;
			binding.MaxReceivedMessageSize = 536870912L;
			binding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;

			if (!windowsAuthentication)
				binding.Security.Mode = SecurityMode.None;
		}
		
		public static void SetDualHttpBinding(DOCsDualHttpBinding binding)
		{
			// See
			// http://msdn.microsoft.com/ru-ru/library/system.servicemodel.wsdualhttpbinding_members(v=vs.110).aspx
			// http://msdn.microsoft.com/ru-ru/library/system.servicemodel.wsdualhttpbinding.aspx
			binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
			binding.UseDefaultWebProxy = true;

			binding.MaxReceivedMessageSize = 512 * 1024 * 1024;
			binding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
			binding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;

			binding.Security.Mode = WSDualHttpSecurityMode.None;
		}
	}
}
