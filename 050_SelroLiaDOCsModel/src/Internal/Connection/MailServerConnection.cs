/*
 * Connects the main mail service client and passes its server push events into the model.
 * Notifications go to the event watcher; messages, tasks and unread counts go to the mail
 * component; reminder changes go to the reminder manager. Handlers are attached when the client is
 * created and detached on disconnect, so a replaced client stops feeding events. Restoring after a
 * drop clears the stored connection result under a lock and hands recovery to the owning server
 * connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Mail.Services;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.Internal.Connection
{
  internal class MailServerConnection : Connection<AppMailClient>
  {
    private readonly object _restoreSync = new object();

    public MailServerConnection(ServerConnection connection) : base(connection)
    {
    }

    public override string Name => AppMailClient.Info.Name;

    /// <summary>
    /// A connection result is also required. OnRestore clears it, so the channel counts as
    /// disconnected until ConnectionResult is set again.
    /// </summary>
    public override bool IsConnected => base.IsConnected && ConnectionResult != null;

    protected override AppMailClient CreateConnection(ClientSettings settings)
    {
      AppMailClient client = ServiceManager.Create<AppMailClient>(settings);

      client.Notify += Notify;
      client.NewMessage += NewMessage;
      client.NewTask += NewTask;
      client.TaskChanged += TaskChanged;
      client.UnreadTaskCountChanged += UnreadTaskCountChanged;
      client.ReminderChanged += ReminderChanged;

      return client;
    }

    /// <summary>
    /// This must mirror the subscriptions in CreateConnection, so that an old client no longer
    /// calls into the model.
    /// </summary>
    protected override void OnDisconnect(AppMailClient server)
    {
      server.Notify -= Notify;
      server.NewMessage -= NewMessage;
      server.NewTask -= NewTask;
      server.TaskChanged -= TaskChanged;
      server.UnreadTaskCountChanged -= UnreadTaskCountChanged;
      server.ReminderChanged -= ReminderChanged;
    }

    #region Обработка событий сервера

    private void Notify(object sender, NotificationData data)
    {
      _connection.EventWatcher.DoCallback(data);
    }

    private void NewMessage(object sender, MailMessage messageData)
    {
      _connection.Mail.RaiseMessageReceived(messageData);
    }

    private void NewTask(object sender, MailTask taskData)
    {
      _connection.Mail.RaiseTaskReceived(taskData);
    }

    private void TaskChanged(object sender, Dictionary<int, List<int>> taskIds)
    {
      _connection.Mail.RaiseTaskChanged(taskIds);
    }

    private void UnreadTaskCountChanged(object sender, int accountId)
    {
      _connection.Mail.RaiseUnreadTaskCountChanged(accountId);
    }

    private void ReminderChanged(object sender, int reminderId)
    {
      // The reminder id is not passed on; the manager is only told that a reminder changed.
      _connection.Mail.ReminderManager.OnReminderChanged();
    }

    #endregion

    protected override ConnectionResult Connect(AppMailClient server, SelroLia.DOCs.Data.ConnectionParameters parameters, ClientCallContext context)
    {
      return server.ConnectMailServer(parameters, context);
    }

    protected override ValueTask<ConnectionResult> ConnectAsync(AppMailClient server, SelroLia.DOCs.Data.ConnectionParameters parameters, ClientCallContext context)
    {
      return server.ConnectMailServerAsync(parameters, context);
    }

    protected override void OnRestore()
    {
      // This is checked without locking first, then again under the lock, because another thread
      // may have reconnected while this one waited.
      if (IsConnected)
      {
        return;
      }

      lock (_restoreSync)
      {
        if (IsConnected)
        {
          return;
        }

        ConnectionResult = null;

        _connection.OnRestore();
      }
    }
  }
}
