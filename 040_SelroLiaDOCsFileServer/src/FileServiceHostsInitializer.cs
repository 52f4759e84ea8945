using System.Linq;

using SelroLia.DOCs.FileServer.Services;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer
{
	/// <summary>
	/// Starts the file server's RPC host (FileServerImpl) on the configured port, with HTTP when
	/// the configuration enables it, with the transport and session timeouts that the program's
	/// appSettings name (CommunicationMode, SessionLostTimeout...). Besides the program's own
	/// formats it serves MessagePack with GZip, which the caching file server fetches files with.
	/// </summary>
	internal static class FileServiceHostsInitializer
	{
		public static ServerContainment InitializeServiceHosts()
		{
			var assembly = typeof(FileServiceHostsInitializer).Assembly;
			DataFormatterSettings.InitializeClientAppSettings(assembly);
			SessionSettings.InitializeSettings(assembly);

			var serializers = DataFormatterSettings.SupportingDataSerializerAlgorithms
				.DefaultIfEmpty(DataSerializerManager.GetDefaultDataSerializerAlgorithm(DataFormatterSettings.SupportingCommunicationMode))
				.Append(DataSerializerAlgorithm.MessagePack).Distinct().ToArray();
			var compressions = DataFormatterSettings.SupportingCompressionAlgorithms
				.Append(CompressionAlgorithm.GZip).Distinct().ToArray();

			var config = FileServerService.Config;
			var service = new ServiceConfiguration(typeof(FileServerImpl), serializers, compressions);
			return new ServerSettings(new[] { service }, config.Port, config.HttpEnabled).Run();
		}
	}
}
