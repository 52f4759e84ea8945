/*
 * A typed collection of task folders bound to a server connection. It can be built from either a
 * sequence or a dictionary keyed by int, and both constructors hand straight off to
 * GuidDomainObjectCollection.
 */
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;

namespace SelroLia.DOCs.Model.Mail
{
	public class TaskFolderCollection : GuidDomainObjectCollection<TaskFolder>
	{
		public TaskFolderCollection(ServerConnection connection, IEnumerable<TaskFolder> collection)
			: base(connection, collection)
		{}

		public TaskFolderCollection(ServerConnection connection, IDictionary<int, TaskFolder> collection)
			: base(connection, collection)
		{}
	}
}
