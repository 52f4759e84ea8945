/*
 * Builds the read-only settings object a server is started with, either for a TCP port with
 * optional HTTP or for a named pipe. Every public constructor and every NamedPipe factory passes
 * its arguments to one private constructor. That constructor validates the service list, runs the
 * algorithm choices through ServerAlgorithmManager and fills in defaults for the HTTP port and
 * session timeouts. In named-pipe mode it also trims the algorithm lists to one entry each. It
 * ends by handing the finished object to each service's Initialize, so services see every property
 * already set, and ToString builds a short label from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Server
{
	public sealed class ServerSettings
	{
		/// <summary>
		/// Takes the communication mode and algorithm lists from DataFormatterSettings and the
		/// session values from SessionSettings, and wraps the single service type in a one-element
		/// array. The pipe connection count of 1 has no effect because named-pipe mode is off.
		/// </summary>
		public ServerSettings(Type serviceType, int port, bool httpEnabled = false, int httpPort = 0, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, string instanceName = null, DomainSettings domainSettings = null)
			: this(new ServiceConfiguration[] { new ServiceConfiguration(serviceType) }, false,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms,
				port, httpEnabled, httpPort, dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, 1, domainSettings,
				SessionSettings.LostTimeout, SessionSettings.IdleTimeout, SessionSettings.KeepAlive)
		{ }

		/// <summary>
		/// Unlike the other constructors, this one passes no session arguments. The private
		/// constructor's defaults therefore apply: zero timeouts become 10 and 80 minutes, and
		/// keep-alive is true.
		/// </summary>
		public ServerSettings(Type serviceType, CommunicationMode communication, IEnumerable<DataSerializerAlgorithm> dataSerializerAlgorithms, IEnumerable<CompressionAlgorithm> compressionAlgorithms, int port, bool httpEnabled = false, int httpPort = 0,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified, ITrafficMeter trafficMeter = null, string instanceName = null, DomainSettings domainSettings = null)
			: this(new ServiceConfiguration[] { new ServiceConfiguration(serviceType) }, false,
				communication, dataSerializerAlgorithms, compressionAlgorithms, port, httpEnabled, httpPort,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, 1, domainSettings)
		{ }

		public ServerSettings(ServiceConfiguration service, int port, bool httpEnabled = false, int httpPort = 0, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, string instanceName = null, DomainSettings domainSettings = null)
			: this(new ServiceConfiguration[] { service }, false,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms,
				port, httpEnabled, httpPort, dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, 1, domainSettings,
				SessionSettings.LostTimeout, SessionSettings.IdleTimeout, SessionSettings.KeepAlive)
		{ }

		public ServerSettings(IReadOnlyList<ServiceConfiguration> services, int port, bool httpEnabled = false, int httpPort = 0, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, string instanceName = null, DomainSettings domainSettings = null)
			: this(services, false,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms,
				port, httpEnabled, httpPort, dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, 1, domainSettings,
				SessionSettings.LostTimeout, SessionSettings.IdleTimeout, SessionSettings.KeepAlive)
		{ }

		/// <summary>
		/// Session timeouts left at default(TimeSpan), which is zero, are replaced by 10 and 80
		/// minutes further down. A zero timeout can't be requested through this path.
		/// </summary>
		public ServerSettings(IReadOnlyList<ServiceConfiguration> services, CommunicationMode communication, IEnumerable<DataSerializerAlgorithm> dataSerializerAlgorithms, IEnumerable<CompressionAlgorithm> compressionAlgorithms, int port, bool httpEnabled = false, int httpPort = 0,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified, ITrafficMeter trafficMeter = null, string instanceName = null, DomainSettings domainSettings = null,
			TimeSpan sessionLostTimeout = default(TimeSpan), TimeSpan sessionIdleTimeout = default(TimeSpan), bool sessionKeepAlive = true)
			: this(services, false, communication, dataSerializerAlgorithms, compressionAlgorithms, port, httpEnabled, httpPort,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, 1, domainSettings,
				sessionLostTimeout, sessionIdleTimeout, sessionKeepAlive)
		{ }

		/// <summary>
		/// The NamedPipe factories pass port 0 and HTTP off, and they supply no domain settings, so
		/// SPN and LdapUrl end up empty. The instance name is required: null or empty throws
		/// ArgumentNullException in the private constructor.
		/// </summary>
		public static ServerSettings NamedPipe(Type serviceType, string instanceName, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, int maxConnections = 1)
		{
			return new ServerSettings(new ServiceConfiguration[] { new ServiceConfiguration(serviceType) }, namedPipeMode: true,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms,
				0, false, 0, dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, maxConnections);
		}

		/// <summary>
		/// The single serializer and compression choices are wrapped in one-element arrays. They
		/// still go through ServerAlgorithmManager before named-pipe mode keeps one entry of each.
		/// </summary>
		public static ServerSettings NamedPipe(Type serviceType, string instanceName, CommunicationMode communication, DataSerializerAlgorithm dataSerializerAlgorithm, CompressionAlgorithm compressionAlgorithm = CompressionAlgorithm.None, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, int maxConnections = 1)
		{
			return new ServerSettings(new ServiceConfiguration[] { new ServiceConfiguration(serviceType) }, namedPipeMode: true,
				communication, new DataSerializerAlgorithm[] { dataSerializerAlgorithm }, new CompressionAlgorithm[] { compressionAlgorithm }, 0, false, 0,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, maxConnections);
		}

		public static ServerSettings NamedPipe(ServiceConfiguration service, string instanceName, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, int maxConnections = 1)
		{
			return new ServerSettings(new ServiceConfiguration[] { service }, namedPipeMode: true,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms, 0, false, 0,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, maxConnections);
		}

		public static ServerSettings NamedPipe(IReadOnlyList<ServiceConfiguration> services, string instanceName, DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, int maxConnections = 1)
		{
			return new ServerSettings(services, namedPipeMode: true,
				DataFormatterSettings.SupportingCommunicationMode, DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms, 0, false, 0,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, maxConnections);
		}

		public static ServerSettings NamedPipe(IReadOnlyList<ServiceConfiguration> services, string instanceName, CommunicationMode communication, DataSerializerAlgorithm dataSerializerAlgorithm, CompressionAlgorithm compressionAlgorithm,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified,
			ITrafficMeter trafficMeter = null, int maxConnections = 1)
		{
			return new ServerSettings(services, namedPipeMode: true, communication,
				new DataSerializerAlgorithm[] { dataSerializerAlgorithm }, new CompressionAlgorithm[] { compressionAlgorithm }, 0, false, 0,
				dateTimeKindToSerialize, dateTimeKindToDeserialize, trafficMeter, instanceName, maxConnections);
		}

		/// <summary>
		/// Holds all validation and defaulting; the namedPipeMode flag decides whether the instance
		/// name is mandatory and whether the algorithm lists are narrowed.
		/// </summary>
		private ServerSettings(IReadOnlyList<ServiceConfiguration> services, bool namedPipeMode,
			CommunicationMode communication, IEnumerable<DataSerializerAlgorithm> dataSerializerAlgorithms, IEnumerable<CompressionAlgorithm> compressionAlgorithms, int port, bool httpEnabled = false, int httpPort = 0,
			DateTimeKind dateTimeKindToSerialize = DateTimeKind.Unspecified, DateTimeKind dateTimeKindToDeserialize = DateTimeKind.Unspecified, ITrafficMeter trafficMeter = null, string instanceName = null,
			int maxConnectionsInNamedPipe = 1, DomainSettings domainSettings = null,
			TimeSpan sessionLostTimeout = default(TimeSpan), TimeSpan sessionIdleTimeout = default(TimeSpan), bool sessionKeepAlive = true)
		{
			// A null list, an empty list or any null element all throw ArgumentNullException. The
			// check runs before any property is set.
			if (services.IsNullOrEmptyReadOnlyCollection() || services.Any(t => t == null))
				throw new ArgumentNullException(nameof(services));

			Services = services;

			Communication = communication;

			// The stored collections are whatever ServerAlgorithmManager returns for these inputs,
			// not the raw arguments. Later steps, including the named-pipe narrowing and ToString,
			// work on these results.
			DataSerializerAlgorithms = ServerAlgorithmManager.GetDataSerializerAlgorithms(communication, dataSerializerAlgorithms);
			CompressionAlgorithms = ServerAlgorithmManager.GetCompressionAlgorithms(compressionAlgorithms);

			DateTimeKindToSerialize = dateTimeKindToSerialize;
			DateTimeKindToDeserialize = dateTimeKindToDeserialize;

			Port = port;

			HttpEnabled = httpEnabled;
			// A zero or negative HTTP port falls back to the main port. For example, httpPort 0
			// with port 8080 gives HttpPort 8080.
			HttpPort = httpPort > 0 ? httpPort : port;
			TrafficMeter = trafficMeter;

			// When domainSettings is null, or its values are null, these become empty strings, so
			// SPN and LdapUrl are never null.
			SPN = domainSettings?.SPN ?? string.Empty;
			LdapUrl = domainSettings?.LdapUrl ?? string.Empty;

			// Zero means "not given" here. A caller passing default(TimeSpan) gets 10 minutes lost
			// and 80 minutes idle.
			SessionLostTimeout = (sessionLostTimeout == default(TimeSpan)) ? TimeSpan.FromMinutes(10) : sessionLostTimeout;
			SessionIdleTimeout = (sessionIdleTimeout == default(TimeSpan)) ? TimeSpan.FromMinutes(80) : sessionIdleTimeout;
			SessionKeepAlive = sessionKeepAlive;

			// A leading or trailing space is rejected with ArgumentException, while spaces inside
			// the name are allowed. For a TCP server, a null or empty name leaves InstanceName
			// null, and ToString checks for that.
			if (!string.IsNullOrEmpty(instanceName))
			{
				if (instanceName[0] == ' ' || instanceName[instanceName.Length - 1] == ' ')
					throw new ArgumentException("InstanceName: " + instanceName);

				InstanceName = instanceName;
			}
			else if (namedPipeMode)
				throw new ArgumentNullException(nameof(instanceName));

			if (namedPipeMode)
			{
				NamedPipeMode = true;
				// Zero or negative counts are clamped to 1; for example, -3 becomes 1.
				MaxConnectionsInNamedPipe = maxConnectionsInNamedPipe > 0 ? maxConnectionsInNamedPipe : 1;

				// Only the first serializer and the last compression algorithm, in the
				// collections' enumeration order, are kept. An empty result from the manager stays
				// empty rather than failing.
				if (DataSerializerAlgorithms.Count > 0)
					DataSerializerAlgorithms = new DataSerializerAlgorithm[] { DataSerializerAlgorithms.First() };

				if (CompressionAlgorithms.Count > 0)
					CompressionAlgorithms = new CompressionAlgorithm[] { CompressionAlgorithms.Last() };
			}

			// Initialize is called last so that each service sees the fully populated settings,
			// including the narrowed algorithm lists. An exception thrown here escapes the
			// constructor, and no settings object is returned.
			foreach (var i in services)
			{
				i.Initialize(this);
			}
		}

		/// <summary>
		/// This is the same list reference the caller passed in.
		/// </summary>
		public IReadOnlyList<ServiceConfiguration> Services { get; }

		public CommunicationMode Communication { get; }

		/// <summary>
		/// Holds the manager's results, cut down to one entry each in named-pipe mode.
		/// </summary>
		public IReadOnlyCollection<DataSerializerAlgorithm> DataSerializerAlgorithms { get; }
		public IReadOnlyCollection<CompressionAlgorithm> CompressionAlgorithms { get; }

		public DateTimeKind DateTimeKindToSerialize { get; }
		public DateTimeKind DateTimeKindToDeserialize { get; }

		public int Port { get; }

		/// <summary>
		/// Null when no name was given for a TCP server; never null or empty in named-pipe mode.
		/// </summary>
		public string InstanceName { get; }

		public ITrafficMeter TrafficMeter { get; }

		public string SPN { get; }

		public string LdapUrl { get; }

		public TimeSpan SessionLostTimeout { get; }
		public TimeSpan SessionIdleTimeout { get; }
		public bool SessionKeepAlive { get; }

		/// <summary>
		/// MaxConnectionsInNamedPipe stays 0 unless this is true, since it is only assigned inside
		/// the named-pipe branch.
		/// </summary>
		public bool NamedPipeMode { get; }
		public int MaxConnectionsInNamedPipe { get; }

		public bool HttpEnabled { get; }
		/// <summary>
		/// Equals Port unless a positive HTTP port was supplied.
		/// </summary>
		public int HttpPort { get; }

		public override string ToString()
		{
			var s = new StringBuilder();

			// A null name is skipped, so a plain TCP label starts directly with the port.
			if (InstanceName != null)
				s.Append(InstanceName);

			// Named-pipe settings have port 0, so their label shows no port part.
			if (Port > 0)
			{
				if (s.Length > 0)
					s.Append(' ');

				s.Append("Port: ").Append(Port);
			}

			// The separator is added only when something came before. That way a label with no
			// name and no port starts directly with the mode.
			if (s.Length > 0)
				s.Append(' ');

			// None entries are filtered out before joining the prefixes with commas. If a list
			// holds only None, its part is empty and the label ends in a space. For example, name
			// "Main" and port 5000 give "Main Port: 5000 " followed by the lowercased mode and the
			// two prefix lists.
			s.Append(Communication.EnumToString().ToLower()).Append(' ')
				.Append(string.Join(",", DataSerializerAlgorithms.Where(a => a != DataSerializerAlgorithm.None).Select(a => a.GetPrefix()))).Append(' ')
				.Append(string.Join(",", CompressionAlgorithms.Where(a => a != CompressionAlgorithm.None).Select(a => a.GetPrefix())));

			return s.ToString();
		}
	}
}
