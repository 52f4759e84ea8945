/*
 * Immutable connection settings for an RPC client: address, wire format, date handling, traffic
 * metering, proxy, authentication, call handler and named-pipe options. Public constructors target
 * a network address and the NamedPipe factories a pipe instance; all of them pass through one
 * private constructor, which validates the address and normalizes values. A handler comes either
 * directly or from a CallHandlerProvider through CallHandlerBuilder.Build, and null falls back to
 * CallHandler.Default. ToString gives a short summary.
 */
using System;
using System.Net;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Client
{
	public sealed class ClientSettings
	{
		/// <summary>
		/// Uses the DataFormatterSettings defaults for communication, serializer and compression,
		/// no handler, so CallHandler.Default, and a throttling delay of 10.
		/// </summary>
		public ClientSettings(
			string serverAddress,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			IWebProxy proxy = null,
			bool windowsAuthentication = false,
			string name = null)
			: this(
				serverAddress,
				false,
				DataFormatterSettings.DefaultCommunicationMode,
				DataFormatterSettings.DefaultDataSerializerAlgorithm,
				DataFormatterSettings.DefaultCompressionAlgorithm,
				null,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				proxy,
				windowsAuthentication,
				name)
		{
		}

		/// <summary>
		/// The only entry point that sets throttlingDelay; a negative value is stored as 0. No
		/// handler is passed, so CallHandler.Default applies.
		/// </summary>
		public ClientSettings(
			string serverAddress,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			IWebProxy proxy = null,
			bool windowsAuthentication = false,
			string name = null,
			int throttlingDelay = 10)
			: this(
				serverAddress,
				false,
				communication,
				dataSerializer,
				compression,
				null,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				proxy,
				windowsAuthentication,
				name,
				1,
				throttlingDelay)
		{
		}

		/// <summary>
		/// Takes a ready handler, with null falling back to CallHandler.Default; the throttling
		/// delay is fixed at 10.
		/// </summary>
		public ClientSettings(
			string serverAddress,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			CallHandler callHandler,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			IWebProxy proxy = null,
			bool windowsAuthentication = false,
			string name = null)
			: this(
				serverAddress,
				false,
				communication,
				dataSerializer,
				compression,
				callHandler,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				proxy,
				windowsAuthentication,
				name,
				1,
				10)
		{
		}

		/// <summary>
		/// Turns the provider into a handler before delegating, e.g.
		/// ConsoleCallHandlerProvider.Instance yields a logging handler because it supplies a
		/// logger.
		/// </summary>
		public ClientSettings(
			string serverAddress,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			CallHandlerProvider provider,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			IWebProxy proxy = null,
			bool windowsAuthentication = false,
			string name = null)
			: this(
				serverAddress,
				false,
				communication,
				dataSerializer,
				compression,
				CallHandlerBuilder.Build(provider),
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				proxy,
				windowsAuthentication,
				name,
				1,
				10)
		{
		}

		/// <summary>
		/// The instance name fills the server address slot, the proxy is always null, and a
		/// maxConnections of 0 or less becomes 1.
		/// </summary>
		public static ClientSettings NamedPipe(
			string instanceName,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			bool windowsAuthentication = false,
			int maxConnections = 1,
			string name = null)
		{
			return new ClientSettings(
				instanceName,
				true,
				DataFormatterSettings.DefaultCommunicationMode,
				DataFormatterSettings.DefaultDataSerializerAlgorithm,
				DataFormatterSettings.DefaultCompressionAlgorithm,
				null,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				null,
				windowsAuthentication,
				name,
				maxConnections);
		}

		/// <summary>
		/// Compression defaults to CompressionAlgorithm.None here instead of
		/// DataFormatterSettings.DefaultCompressionAlgorithm.
		/// </summary>
		public static ClientSettings NamedPipe(
			string instanceName,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression = CompressionAlgorithm.None,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			bool windowsAuthentication = false,
			int maxConnections = 1,
			string name = null)
		{
			return new ClientSettings(
				instanceName,
				true,
				communication,
				dataSerializer,
				compression,
				null,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				null,
				windowsAuthentication,
				name,
				maxConnections);
		}

		/// <summary>
		/// Named-pipe variant taking a ready handler; null falls back to CallHandler.Default.
		/// </summary>
		public static ClientSettings NamedPipe(
			string instanceName,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			CallHandler callHandler,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			bool windowsAuthentication = false,
			int maxConnections = 1,
			string name = null)
		{
			return new ClientSettings(
				instanceName,
				true,
				communication,
				dataSerializer,
				compression,
				callHandler,
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				null,
				windowsAuthentication,
				name,
				maxConnections);
		}

		/// <summary>
		/// Named-pipe variant that gets its handler from the provider through
		/// CallHandlerBuilder.Build.
		/// </summary>
		public static ClientSettings NamedPipe(
			string instanceName,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			CallHandlerProvider provider,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			bool windowsAuthentication = false,
			int maxConnections = 1,
			string name = null)
		{
			return new ClientSettings(
				instanceName,
				true,
				communication,
				dataSerializer,
				compression,
				CallHandlerBuilder.Build(provider),
				dateTimeKindToSerialize,
				dateTimeKindToDeserialize,
				trafficMeter,
				null,
				windowsAuthentication,
				name,
				maxConnections);
		}

		// ReSharper disable once TooManyArguments
		private ClientSettings(
			string serverAddress,
			bool namedPipeMode,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression,
			CallHandler callHandler,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified,
			DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null,
			IWebProxy proxy = null,
			bool windowsAuthentication = false,
			string name = null,
			int maxConnectionsInNamedPipe = 1,
			int throttlingDelay = 10)
		{
			// Null and empty addresses both throw ArgumentNullException.
			if (string.IsNullOrEmpty(serverAddress))
			{
				throw new ArgumentNullException(nameof(serverAddress));
			}

			// The address is non-empty here, so both indexes are valid. A leading or trailing
			// space throws, e.g. " host" or "host "; tabs and other whitespace are not checked.
			if (serverAddress[0] == ' ' || serverAddress[serverAddress.Length - 1] == ' ')
			{
				throw new ArgumentException("ServerAddress: " + serverAddress);
			}

			Communication = communication;
			ServerAddress = serverAddress;
			Name = name;
			// DataSerializer holds the algorithm DataSerializerManager selects from the requested
			// one and the communication mode, not the argument itself.
			DataSerializer = DataSerializerManager.SelectDataSerializerAlgorithm(dataSerializer, communication);
			Compression = compression;
			DateTimeKindToSerialize = dateTimeKindToSerialize;
			DateTimeKindToDeserialize = dateTimeKindToDeserialize;
			TrafficMeter = trafficMeter;
			// A null handler from any overload is replaced here by CallHandler.Default.
			CallHandler = callHandler ?? RPC.Client.CallHandler.Default;
			Proxy = proxy;
			WindowsAuthentication = windowsAuthentication;
			// Negative delays clamp to 0, e.g. -5 becomes 0 while 25 stays 25.
			ThrottlingDelay = throttlingDelay < 0 ? 0 : throttlingDelay;

			// Outside named-pipe mode NamedPipeMode stays false and MaxConnectionsInNamedPipe
			// stays 0, whatever count was passed.
			if (namedPipeMode)
			{
				NamedPipeMode = true;
				// Counts below 1 become 1, e.g. 0 or -3 both give 1.
				MaxConnectionsInNamedPipe = maxConnectionsInNamedPipe > 0 ? maxConnectionsInNamedPipe : 1;
			}
		}

		public CommunicationMode Communication { get; }
		public string ServerAddress { get; }
		public string Name { get; }
		public DataSerializerAlgorithm DataSerializer { get; }
		public CompressionAlgorithm Compression { get; }
		public DateTimeKind DateTimeKindToSerialize { get; }
		public DateTimeKind DateTimeKindToDeserialize { get; }
		public ITrafficMeter TrafficMeter { get; }
		public CallHandler CallHandler { get; }
		public bool WindowsAuthentication { get; }
		public int ThrottlingDelay { get; }
		public bool NamedPipeMode { get; }
		public int MaxConnectionsInNamedPipe { get; }
		public IWebProxy Proxy { get; }

		/// <summary>
		/// Address, a space and the mode name, then serializer and compression, each added only
		/// when not None.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(ServerAddress).Append(' ').Append(Communication.EnumToString());

			if (DataSerializer != DataSerializerAlgorithm.None)
				sb.Append(' ').Append(DataSerializer.EnumToString());

			if (Compression != CompressionAlgorithm.None)
				sb.Append(' ').Append(Compression.EnumToString());

			return sb.ToString();
		}
	}
}
