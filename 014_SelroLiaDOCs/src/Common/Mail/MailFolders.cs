using System;

namespace SelroLia.DOCs.Common.Mail
{
	/// <summary>
	/// Guids of the system mail and task folders (rows of the MailFolders table). Only the Outbox
	/// guid comes from the database setup action that inserts it; the other guids are fixed by
	/// this build.
	/// </summary>
	public static class MailFolders
	{
		public static readonly Guid Inbox = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a01");

		public static readonly Guid Outbox = new Guid("9da39d21-9c9b-49b0-9e86-86e71407e90c");

		public static readonly Guid SentItems = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a02");

		public static readonly Guid Drafts = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a03");

		public static readonly Guid DeletedItems = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a04");

		public static readonly Guid ActiveTasks = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a05");

		public static readonly Guid CompletedTasks = new Guid("0b6f4b8e-3f53-4c1e-9a41-6d2a1c1f0a06");

		/// <summary>
		/// The system mail folders whose row ids the server keeps in its cache; each must exist in
		/// the MailFolders table.
		/// </summary>
		public static Guid[] GetFolders()
		{
			return new[] { Inbox, Outbox, SentItems, Drafts, DeletedItems };
		}
	}
}
