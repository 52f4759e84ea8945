/*
 * Server-side contract of AppMailReminders, sharing the client's service name and per-call,
 * streamed-response settings; an implementation returns the ReminderData list for the
 * ConnectionParameters of each call.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Data.Mail.Services
{
	public abstract class AppMailRemindersServer : ServiceServer
	{
		protected AppMailRemindersServer()
		{
		}

		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Mail.Services", "AppMailReminders", InstanceMode.PerCall, TransferMode.StreamedResponse);

		[AttachedTo("GetReminders")]
		public abstract ValueTask<List<ReminderData>> GetReminders(ConnectionParameters parameters, ServerCallContext context);
	}
}
