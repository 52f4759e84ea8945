/*
 * Client side of the AppMailReminders service: subclasses implement GetRemindersAsync to fetch
 * reminder data for the given connection parameters, and GetReminders runs it through
 * TaskSyncCall.Execute to return the list synchronously.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Data.Mail.Services
{
	public abstract class AppMailRemindersClient : ServiceClient
	{
		protected AppMailRemindersClient(ClientSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// Per-call instances with streamed responses only, unlike the per-session, fully streamed
		/// file service.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Mail.Services", "AppMailReminders", InstanceMode.PerCall, TransferMode.StreamedResponse);

		[AttachedTo("GetReminders")]
		public abstract ValueTask<List<ReminderData>> GetRemindersAsync(ConnectionParameters parameters, ClientCallContext context = null);

		[AttachedTo("GetReminders")]
		public virtual List<ReminderData> GetReminders(ConnectionParameters parameters, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute<ConnectionParameters, ClientCallContext, List<ReminderData>>(GetRemindersAsync, parameters, context);
		}
	}
}
