/*
 * Holds the mail rules of a server connection, built from a sequence or an integer-keyed
 * dictionary; all behavior comes from the base collection.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailRuleCollection : GuidDomainObjectCollection<MailRule>
	{
		public MailRuleCollection(ServerConnection connection, IEnumerable<MailRule> collection)
			: base(connection, collection)
		{
		}

		public MailRuleCollection(ServerConnection connection, IDictionary<Int32, MailRule> collection)
			: base(connection, collection)
		{
		}
	}
}
