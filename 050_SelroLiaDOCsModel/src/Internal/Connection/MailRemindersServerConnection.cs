/*
 * Supplies the mail reminders service client for a shared server connection. The client comes from
 * the service manager with the given settings, and payloads always use JSON with no compression.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.Internal.Connection
{
  /// <summary>
  /// This class is not sealed, so a subclass can still override these wire settings.
  /// </summary>
  internal class MailRemindersServerConnection : Connection<AppMailRemindersClient>
  {
    public MailRemindersServerConnection(ServerConnection connection) : base(connection)
    {
    }

    public override string Name => AppMailRemindersClient.Info.Name;

    protected override DataSerializerAlgorithm GetDataSerializer(ConnectionParameters parameters)
    {
      return DataSerializerAlgorithm.Json;
    }

    protected override CompressionAlgorithm GetCompression(ConnectionParameters parameters)
    {
      return CompressionAlgorithm.None;
    }

    protected override AppMailRemindersClient CreateConnection(ClientSettings settings)
    {
      return ServiceManager.Create<AppMailRemindersClient>(settings);
    }
  }
}
