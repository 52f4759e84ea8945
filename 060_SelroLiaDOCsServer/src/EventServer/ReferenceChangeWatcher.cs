using System.ServiceModel;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.Server.EventServer
{
	internal class ReferenceChangeWatcher : WatcherItem
	{
		public override ICommunicationObject Callback
		{
			// No callback channel; notifications are handled in process rather than sent to a
			// client.
			get { return null; }
		}

		public override void Notify( NotificationInfo info )
		{
			// Other notification kinds are ignored.
			if ( info is ObjectNotification )
				EventServerConnection.ProcessNotification( (ObjectNotification)info );
		}
	}
}
