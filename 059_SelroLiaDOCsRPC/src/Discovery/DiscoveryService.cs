using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Discovery
{
	/// <summary>
	/// Информация о доступном сервисе.
	/// </summary>
	public sealed class DiscoveryService
	{
		#region Поля
		/// <summary>
		/// Дополнительные параметры сервиса.
		/// </summary>
		private readonly Dictionary<string, string> _extensions;
		/// <summary>
		/// Хэш код.
		/// </summary>
		private readonly int _hashCode;
		#endregion


		/// <summary>
		/// Дата создания.
		/// </summary>
		public DateTime CreationDate { get; } = DateTime.Now;

		#region Конструкторы

		internal DiscoveryService(
			string serverName, string serviceName, string instanceName, int port,
			string version, CommunicationMode communication,
			IEnumerable<DataSerializerAlgorithm> dataSerializerAlgorithms,
			IEnumerable<CompressionAlgorithm> compressionAlgorithms,
			Dictionary<string, string> extensions)
		{
			// Null names become empty strings, so the hash, GetDescription and ToString can call
			// string members without null checks.
			ServerName = serverName ?? String.Empty;
			ServiceName = serviceName ?? String.Empty;
			InstanceName = instanceName ?? String.Empty;
			Port = port;
			Version = version ?? String.Empty;
			Communication = communication;

			if (dataSerializerAlgorithms == null)
			{
				dataSerializerAlgorithms = Array.Empty<DataSerializerAlgorithm>();
			}
			// Over TCPOverHTTP11, Text is always removed from the list; in every other mode it is
			// always added, even when the caller did not list it.
			if (Communication == SelroLia.DOCs.Common.CommunicationMode.TCPOverHTTP11)
			{
				dataSerializerAlgorithms = dataSerializerAlgorithms.Where(a => a != SelroLia.DOCs.Common.DataSerializerAlgorithm.Text);
			}
			else
			{
				dataSerializerAlgorithms = dataSerializerAlgorithms.Union(new[] { SelroLia.DOCs.Common.DataSerializerAlgorithm.Text });
			}

			// Duplicates are removed and the values sorted by numeric value, so the same set
			// always gives the same array, whatever its input order.
			DataSerializerAlgorithms = dataSerializerAlgorithms.Distinct().OrderBy(a => (int)a).ToArray();
			// None is always included, so the compression list is never empty, even when null is
			// passed.
			CompressionAlgorithms = (compressionAlgorithms ?? Array.Empty<CompressionAlgorithm>()).Union(new[] { SelroLia.DOCs.Common.CompressionAlgorithm.None }).Distinct().OrderBy(a => (int)a).ToArray();

			// The dictionary is stored as given, not copied, and may be null; the indexer and
			// CreateServiceSpecification handle null.
			_extensions = extensions;

			// Identity rests only on server, instance and service names, compared without regard
			// to case; port, version and algorithms play no part.
			_hashCode = unchecked(((ServerName.ToUpperInvariant().GetHashCode() * 397)
				^ InstanceName.ToUpperInvariant().GetHashCode()) * 397
				^ ServiceName.ToUpperInvariant().GetHashCode());
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Имя сервера.
		/// </summary>
		public string ServerName { get; }
		/// <summary>
		/// Имя сервиса.
		/// </summary>
		public string ServiceName { get; }

		/// <summary>
		/// Имя экземпляра.
		/// </summary>
		public string InstanceName { get; }
		/// <summary>
		/// Порт.
		/// </summary>
		public int Port { get; }
		/// <summary>
		/// Версия.
		/// </summary>
		public string Version { get; }
		/// <summary>
		/// Тип передачи данных.
		/// </summary>
		public CommunicationMode Communication { get; }
		/// <summary>
		/// Поддерживаемые алгоритмы сериализации данных.
		/// </summary>
		public DataSerializerAlgorithm[] DataSerializerAlgorithms { get; }
		/// <summary>
		/// Поддерживаемые алгоритмы сжатия данных.
		/// </summary>
		public CompressionAlgorithm[] CompressionAlgorithms { get; }

		/// <summary>
		/// Возвращает параметры сервиса.
		/// </summary>
		/// <param name="key">Имя параметра.</param>
		/// <returns>Значение параметра.</returns>
		public string this[string key]
		{
			get
			{
				// A null key is looked up as an empty string, and a missing dictionary or key
				// returns null rather than throwing.
				if (_extensions == null ||
					!_extensions.TryGetValue(key ?? String.Empty, out string value))
					return null;

				return value;
			}
		}

		#endregion

		#region Статические методы

		/// <summary>
		/// Создает спецификацию сервиса.
		/// </summary>
		/// <param name="server">Сервер.</param>
		/// <param name="name">Сервис.</param>
		/// <param name="port">Порт.</param>
		/// <param name="stringConnectionToPort">Используется строковое подключение, без указания порта.</param>
		/// <param name="udpDiscovery">Значение, указывающее на необходимость использования механизма обнаружения.</param>
		/// <param name="communication">Тип передачи данных.</param>
		/// <param name="serverInfo">Параметры сервера.</param>
		/// <returns>Спецификация сервиса.</returns>
		internal static ServiceSpecification CreateServiceSpecification(
			string server, string name, int port, bool stringConnectionToPort,
			bool udpDiscovery, CommunicationMode? communication,
			DiscoveryService serverInfo)
			=> new ServiceSpecification(
				server, name, port, serverInfo?.InstanceName, serverInfo?.Version,
				stringConnectionToPort, udpDiscovery, serverInfo?.Communication ?? communication,
				serverInfo != null, serverInfo?.CompressionAlgorithms, serverInfo?.DataSerializerAlgorithms, serverInfo?._extensions);

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает описание.
		/// </summary>
		/// <returns>Описание.</returns>
		public string GetDescription()
		{
			StringBuilder result = new StringBuilder(ServerName);

			// Example: server "HOST", instance "A", port 5000 gives "HOST\A 5000" before the
			// service name.
			if (InstanceName.Length > 0)
				result.Append('\\').Append(InstanceName);
			if (Port > 0)
				result.Append(' ').Append(Port);

			// Text and None are left out because every record adds them; with nothing else present
			// the list is empty, so the text ends in a space.
			result.Append(' ').Append(ServiceName)
				.Append(' ').Append(Communication.EnumToString().ToLowerInvariant())
				.Append(' ').Append(String.Join(",", DataSerializerAlgorithms.Where(a => a != SelroLia.DOCs.Common.DataSerializerAlgorithm.Text).Select(a => a.GetPrefix())))
				.Append(' ').Append(String.Join(",", CompressionAlgorithms.Where(a => a != SelroLia.DOCs.Common.CompressionAlgorithm.None).Select(a => a.GetPrefix())));

			return result.ToString();
		}

		#endregion


		#region Перегрузки

		/// <summary>
		/// Указывает, эквивалентен ли текущий объект другому объекту того же типа.
		/// </summary>
		/// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
		/// <returns>
		/// <see langword="true"/>, если текущий объект равен параметру <paramref name="obj"/>, в противном случае — <see langword="false"/>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Equality checks the hash codes first, then compares the names without regard to case.
			return obj is DiscoveryService ds && _hashCode == ds._hashCode
				&& ServerName.ToUpperInvariant() == ds.ServerName.ToUpperInvariant()
				&& InstanceName.ToUpperInvariant() == ds.InstanceName.ToUpperInvariant()
				&& ServiceName.ToUpperInvariant() == ds.ServiceName.ToUpperInvariant();
		}
		/// <summary>
		/// Служит хэш-функцией по умолчанию.
		/// </summary>
		/// <returns>Хэш-код для текущего объекта.</returns>
		public override int GetHashCode()
		{
			return _hashCode;
		}
		/// <summary>
		/// Преобразует сервер в строку с учётом имени сервера и экземпляра.
		/// </summary>
		/// <returns>Строка.</returns>
		public override string ToString()
		{
			string server = ServerName;
			if (InstanceName.Length > 0)
				server += $"\\{InstanceName}";
			return server;
		}

		#endregion


	}
}
