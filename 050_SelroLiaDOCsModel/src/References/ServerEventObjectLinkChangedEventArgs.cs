using System;
using System.Collections.Generic;
using ChangedLinkInfo = SelroLia.DOCs.Data.ChangedLinkInfo;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// A server event on an object's links, as the event service hands it to the handler's action:
	/// the object, the links changed (link group with the added and removed object ids) and the
	/// handler. Like ServerEventArgs it is never dispatched through a Reference.
	/// </summary>
	public sealed class ServerEventObjectLinkChangedEventArgs : ObjectLinkChangedEventArgsBase, IServerEventHandlerProvider
	{
		public ServerEventObjectLinkChangedEventArgs(ReferenceObject referenceObject, List<ChangedLinkInfo> changedLinks, ServerEventHandler serverEventHandler)
			: base(referenceObject)
		{
			ChangedLinks = changedLinks ?? throw new ArgumentNullException(nameof(changedLinks));
			ServerEventHandler = serverEventHandler ?? throw new ArgumentNullException(nameof(serverEventHandler));
		}

		public List<ChangedLinkInfo> ChangedLinks { get; }

		public ServerEventHandler ServerEventHandler { get; }

		internal override TypeOfLinkChange TypeOfChange => TypeOfLinkChange.After;

		internal override bool CanRaiseObjectChanged(Reference reference) => false;

		internal override void RaiseObjectChanged(Reference reference)
		{
		}
	}
}
