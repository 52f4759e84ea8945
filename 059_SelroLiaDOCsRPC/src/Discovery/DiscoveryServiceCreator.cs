using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Discovery
{
	/// <summary>
	/// Создание параметров сервиса.
	/// </summary>
	public static class DiscoveryServiceCreator
	{
		#region Поля
		/// <summary>
		/// Элемент информации о сервисе.
		/// </summary>
		public const string ServerInfoKey = "ServerInfo";
		/// <summary>
		/// Имя.
		/// </summary>
		public const string NameKey = "Name";
		/// <summary>
		/// Сервис.
		/// </summary>
		public const string ServiceKey = "Service";
		/// <summary>
		/// Экземпляр.
		/// </summary>
		public const string InstanceKey = "Instance";
		/// <summary>
		/// Порт.
		/// </summary>
		public const string PortKey = "Port";
		/// <summary>
		/// Версия.
		/// </summary>
		public const string VersionKey = "Version";
		/// <summary>
		/// Вариант передачи данных.
		/// </summary>
		public const string CommunicationKey = "Communication";
		/// <summary>
		/// Используемые алгоритмы сжатия данных.
		/// </summary>
		public const string CompressionKey = "Compression";
		/// <summary>
		/// Используемые алгоритмы сериализации данных.
		/// </summary>
		public const string DataSerializerKey = "DataSerializer";
		/// <summary>
		/// Дополнительные параметры.
		/// </summary>
		public const string ExtensionsKey = "Extensions";
		#endregion



		/// <summary>
		/// Создает параметры серера из сервиса.
		/// </summary>
		/// <param name="service">Параметры сервиса.</param>
		/// <returns>Параметры сервера.</returns>
		public static NotifyMessage DataFromService(ServiceConfiguration service)
		{
			if (service == null)
				throw new ArgumentNullException(nameof(service));

			// The callback may add extension entries to options before they are copied into the
			// message.
			NetworkDiscoveryOptions options = new NetworkDiscoveryOptions(service.ServiceInfo, service.Settings);
			service.OnCreateNetworkDiscovery?.Invoke(options);

			// An empty extension set is sent as null, so the receiver sees no extensions at all
			// rather than an empty map.
			NotifyMessage notify = new NotifyMessage()
			{
				ServiceName = service.ServiceInfo.Name,
				InstanceName = service.Settings.InstanceName,
				Port = service.Settings.Port,
				ServerName = Environment.MachineName,
				Version = "18.0.3.0",
				Communication = (byte)service.Settings.Communication,
				DataSerializerAlgorithms = service.DataSerializerAlgorithms?.Select(a => (byte)a).ToArray(),
				CompressionAlgorithms = service.CompressionAlgorithms?.Select(a => (byte)a).ToArray(),
				Extensions = options.Extensions.Count == 0 ? null : options.Extensions
			};

			return notify;
		}

		/// <summary>
		/// Дополняет данные из сообщения.
		/// </summary>
		/// <param name="message">Сервер, полученный из сообщения о сервере.</param>
		/// <returns>Информация о сервисе.</returns>
		public static DiscoveryService FromMessage(NotifyMessage message)
		{
			if (message == null)
				return null;

			string server = message.ServerName;
			string service = message.ServiceName;
			string instance = message.InstanceName;
			int port = message.Port;
			string version = message.Version;
			byte communication = message.Communication;
			byte[] dsa = message.DataSerializerAlgorithms;
			// Each byte is cast straight to the enum value, with no range check; a null array
			// passes on as null, and the constructor then uses defaults.
			IEnumerable<DataSerializerAlgorithm> dsaResult = (dsa == null) ? null : dsa.Select(a => (DataSerializerAlgorithm)a);
			byte[] ca = message.CompressionAlgorithms;
			IEnumerable<CompressionAlgorithm> caResult = (ca == null) ? null : ca.Select(a => (CompressionAlgorithm)a);

			// The communication byte is cast with no range check, like the algorithm bytes.
			return new DiscoveryService(server, service, instance, port, version, (CommunicationMode)communication, dsaResult, caResult, message.Extensions);
		}

		/// <summary>
		/// Дополняет данные из элемента дополнительной информации сообщения.
		/// </summary>
		/// <param name="extensions">Дополнительная информация.</param>
		/// <returns>Информация о сервере.</returns>
		public static DiscoveryService FromXml(IEnumerable<XElement> extensions)
		{
			// Only the first ServerInfo element is used; any later ones are ignored.
			XElement serverInfo = extensions?.FirstOrDefault(e => e.Name == ServerInfoKey);
			return (serverInfo == null) ? null : FromXml(serverInfo);
		}
		/// <summary>
		/// Дополняет данные из элемента <see cref="ServerInfoKey"/>.
		/// </summary>
		/// <param name="extension">Информация о сервере.</param>
		/// <returns>Информация о сервере.</returns>
		public static DiscoveryService FromXml(XElement extension)
		{
			if (extension == null || extension.Name != ServerInfoKey)
				return null;

			string server = extension.Attribute(NameKey)?.Value;
			string service = extension.Attribute(ServiceKey)?.Value;
			string instance = extension.Attribute(InstanceKey)?.Value;
			// A missing or unreadable port becomes 0, and GetDescription then leaves the port out.
			int.TryParse(extension.Attribute(PortKey)?.Value ?? String.Empty, out int port);
			string version = extension.Attribute(VersionKey)?.Value;
			// ToDictionary throws if two child elements share the same local name.
			Dictionary<string, string> ex = extension.Element(ExtensionsKey)?.Elements()
				.ToDictionary(e => e.Name.LocalName, e => e.Value);
			// A missing or unreadable value leaves communication at the enum's default value.
			Enum.TryParse(extension.Attribute(CommunicationKey)?.Value ?? String.Empty, out CommunicationMode communication);
			// An absent attribute splits into a single empty entry, which ParsePrefix receives as
			// well as any real prefixes.
			IEnumerable<DataSerializerAlgorithm> dsa = (extension.Attribute(DataSerializerKey)?.Value ?? String.Empty).Split(' ').Select(s => DataSerializerAlgorithmExtensions.ParsePrefix(s));
			IEnumerable<CompressionAlgorithm> ca = (extension.Attribute(CompressionKey)?.Value ?? String.Empty).Split(' ').Select(s => CompressionAlgorithmExtensions.ParsePrefix(s));

			return new DiscoveryService(server, service, instance, port, version, communication, dsa, ca, ex);
		}

		/// <summary>
		/// Создает информацию о сервисе.
		/// </summary>
		/// <param name="info">Информация о сервисе.</param>
		/// <param name="settings">Параметры сервера.</param>
		/// <param name="extensions">Другие параметры.</param>
		/// <returns>Элемент с информацией о сервисе.</returns>
		public static XElement ToXml(ServiceInfo info, ServerSettings settings, Dictionary<string, string> extensions)
		{
			// Text and None are left out of the attribute lists; a reader gets them back from the
			// DiscoveryService constructor.
			XElement extension = new XElement(ServerInfoKey,
				new XAttribute(NameKey, Environment.MachineName),
				new XAttribute(ServiceKey, info.Name),
				new XAttribute(InstanceKey, settings.InstanceName ?? String.Empty),
				new XAttribute(PortKey, settings.Port),
				new XAttribute(VersionKey, "18.0.3.0"),
				new XAttribute(CommunicationKey, settings.Communication),
				new XAttribute(CompressionKey, settings.GetSupportingCompressionAlgorithms()),
				new XAttribute(DataSerializerKey, settings.GetSupportingDataSerializerAlgorithms()));

			// extensions must not be null; the Extensions element is written only when there are
			// entries.
			if (extensions.Count > 0)
			{
				extension.Add(new XElement(ExtensionsKey, extensions.Select(e => new XElement(e.Key, e.Value))));
			}

			return extension;
		}

		/// <summary>
		/// Возвращает поддерживаемые алгоритмы сериализации данных для остальных машин.
		/// </summary>
		/// <param name="settings">Параметры сервера.</param>
		/// <returns>Поддерживаемые алгоритмы сериализации данных для остальных машин в виде строки, разделенной пробелом.</returns>
		private static string GetSupportingDataSerializerAlgorithms(this ServerSettings settings)
		{
			// Prefixes are sorted as text, so the attribute does not depend on the order in the
			// settings.
			var result = settings.DataSerializerAlgorithms.Where(a => a != SelroLia.DOCs.Common.DataSerializerAlgorithm.Text).Select(a => a.GetPrefix()).OrderBy(a => a);

			return String.Join(" ", result);
		}
		/// <summary>
		/// Возвращает поддерживаемые алгоритмы сжатия данных для остальных машин.
		/// </summary>
		/// <param name="settings">Параметры сервера.</param>
		/// <returns>Поддерживаемые алгоритмы сжатия данных для остальных машин в виде строки, разделенной пробелом.</returns>
		private static string GetSupportingCompressionAlgorithms(this ServerSettings settings)
		{
			var result = settings.CompressionAlgorithms.Where(a => a != SelroLia.DOCs.Common.CompressionAlgorithm.None).Select(a => a.GetPrefix()).OrderBy(a => a);

			return String.Join(" ", result);
		}
	}
}
