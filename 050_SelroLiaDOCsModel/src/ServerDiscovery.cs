using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Поиск сервера приложений по строке подключения: "сервер\экземпляр" ищется в сети, "сервер[:порт]"
	/// берётся как адрес (порт по умолчанию <see cref="ServerDefaultPort.ApplicationServer"/>).
	/// </summary>
	public static class ServerDiscovery
	{
		/// <summary>
		/// Разбирает строку подключения к серверу приложений.
		/// </summary>
		/// <param name="server">Строка подключения.</param>
		/// <param name="useEndpoints">Искать сервер в сети и для строки вида "сервер[:порт]".</param>
		/// <param name="timeout">Время поиска; по умолчанию время поиска службы.</param>
		public static ServiceSpecification Find(string server, bool useEndpoints = true, TimeSpan timeout = default)
		{
			return ServiceManager.AnalyzeAddress(server, AppServer.Info.Name, ServerDefaultPort.ApplicationServer, useEndpoints, searchTime: timeout);
		}

		/// <summary>
		/// Версия найденного сервера в виде числа (18.0.3 — 180003000); 0, если сервер не сообщил
		/// версию.
		/// </summary>
		public static int GetServerVersion(ServiceSpecification service)
		{
			if (service == null)
				throw new ArgumentNullException(nameof(service));

			if (!Version.TryParse(service.Version, out var version))
				return 0;

			return version.Major * 10000000 + version.Minor * 100000 + Math.Max(version.Build, 0) * 1000;
		}

		/// <summary>
		/// Описание найденного сервера; null, если сервер не найден.
		/// </summary>
		public static ServerDescription GetServerDescription(ServiceSpecification service)
		{
			if (service == null)
				throw new ArgumentNullException(nameof(service));

			if (!service.ServerFinded)
				return null;

			return new ServerDescription(
				service.ServerNameWithInstance,
				service.Communication ?? DataFormatterSettings.DefaultCommunicationMode,
				service.CompressionAlgorithms ?? Array.Empty<CompressionAlgorithm>(),
				service.DataSerializerAlgorithms ?? Array.Empty<DataSerializerAlgorithm>());
		}
	}
}
