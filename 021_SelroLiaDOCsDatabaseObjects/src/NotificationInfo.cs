using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Payload of a single change event, shared by every watcher that receives it.
	/// </summary>
	public abstract class NotificationInfo
	{
		/// <summary>
		/// List of connections to notify. The list may be created after the current <see cref="NotificationInfo"/> instance constructor.
		/// </summary>
		internal List<WatcherItem> Watchers;

		protected NotificationInfo()
		{
		}
	}

	public abstract class WatcherItem
	{
		private LinkedListNode<WatcherItem> _node;
		
		/// <summary>
		/// A node may only be set when the current one is null. This stops a watcher from sitting
		/// in two lists at once.
		/// </summary>
		public LinkedListNode<WatcherItem> Node
		{
			get => _node;
			set
			{
				if (_node != null && value != null)
					throw new InvalidOperationException();
				_node = value;
			}
		}

		/// <summary>
		/// A missing writer counts as closed.
		/// </summary>
		public bool IsClosed => !(Writer?.IsOpened() ?? true);

		public abstract NotifyWriter<NotificationData> Writer { get; }

		public abstract void Notify(NotificationInfo info);

		protected WatcherItem()
		{
		}
	}
}
