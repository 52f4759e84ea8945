/*
 * Builds endpoint address strings for net.tcp, HTTP and named-pipe services and attaches an
 * endpoint behavior. GetAddress composes scheme, server, service and an authentication segment,
 * then adds optional compression and serializer prefixes. The other builders use either a fixed
 * localhost host or a host the caller supplies. ConfigureEndpoint lets DataSerializerManager
 * configure the endpoint first and falls back to StandardEndpointBehavior.
 */
using System;
using System.ServiceModel.Description;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.WCFExtensions.Behaviors;

namespace SelroLia.DOCs.WCFExtensions.Endpoint
{
	public static class EndpointConfigurator
	{
		#region Create Server EndPoint Address

		public static string GetAddress(bool isNetTcp, string serverAddress, string serviceName, bool windowsAuthentication, CompressionAlgorithm compression = CompressionAlgorithm.None, DataSerializerAlgorithm dataSerializer = DataSerializerAlgorithm.None)
		{
			var builder = new StringBuilder(128);

			if (isNetTcp)
				builder.Append("net.tcp");
			else
				builder.Append("http");

			builder.Append("://").Append(serverAddress).Append('/').Append(serviceName).Append('/');

			if (windowsAuthentication)
				builder.Append("win");
			else
				builder.Append("docs");

			if (compression != CompressionAlgorithm.None)
				builder.Append('/').Append(compression.GetPrefix());

			if (dataSerializer != DataSerializerAlgorithm.None)
				builder.Append('/').Append(dataSerializer.GetPrefix());

			return builder.ToString();
		}

		public static string GetNetTcpServerAddress(int port, string serviceName, bool windowsAuthentication)
		{
			string authmode = windowsAuthentication ? "win" : "docs";
			return string.Format("net.tcp://localhost:{0}/{1}/{2}", port, serviceName, authmode);
		}

		/// <summary>
		/// Получает адрес метаданных для заданного значения порта TCP 
		/// </summary>
		public static string GetNetTcpMetadataServerAddress(int port, string serviceName)
		{
			return String.Format("net.tcp://localhost:{0}/{1}/mex", port, serviceName);
		}

		public static string GetHttpServerAddress(string instanceName, string serviceName)
		{
			if (String.IsNullOrEmpty(instanceName))
			{
				return "http://localhost/" + serviceName + "/docs";
			}
			else
			{
				return "http://localhost/" + instanceName + "/" + serviceName + "/docs";
			}
		}

		public static string GetNetTcpAddress(string serverAddress, string instanceName, string serviceName)
		{
			return "net.tcp://" + serverAddress + "/" + instanceName + "/" + serviceName;
		}

		public static string GetNetTcpAddress(string serverAddress, int port, string serviceName)
		{
			return string.Format("net.tcp://{0}:{1}/{2}", serverAddress, port, serviceName);
		}

		public static string GetNetTcpAddress(string serverAddress, string serviceName)
		{
			return "net.tcp://" + serverAddress + "/" + serviceName;
		}

		public static string GetNamedPipeAddress(string instanceName, string serviceName)
		{
			// The instance name goes after the service name here, the reverse of the HTTP form:
			// service "Svc" with instance "A" ends in "/Svc/A".
			var builder = new StringBuilder("net.pipe://localhost/SelroLiaDOCs/").Append(serviceName);
			if (!String.IsNullOrEmpty(instanceName))
				builder.Append('/').Append(instanceName);
			return builder.ToString();
		}
		#endregion
		#region ConfigureEndpoint

		public static void ConfigureEndpoint(ServiceEndpoint endpoint, DataSerializerAlgorithm dataSerializer)
		{
			if (endpoint == null)
				throw new ArgumentNullException(nameof(endpoint));

			// The default behavior is added only when DataSerializerManager reports that it did
			// not configure the endpoint.
			if (!DataSerializerManager.ConfigureEndpoint(endpoint, dataSerializer))
			{
				var behavior = new StandardEndpointBehavior();
				endpoint.Behaviors.Add(behavior);
			}
		}

		#endregion
	}
}
