/*
 * Holds the categories attached to one mail item. The base collection takes its connection from
 * owner.Account.Connection, so owner must not be null. ToString joins each category's Name with ";
 * ", for example "Work; Urgent", and an empty collection gives an empty string.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailCategoryCollection : GuidDomainObjectCollection<MailCategory>
	{
		#region Fields

		private MailItem owner;

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Constructors

		public MailCategoryCollection( MailItem owner, IEnumerable<MailCategory> collection )
			: base( owner.Account.Connection, collection )
		{
			this.owner = owner;
		}

		public MailCategoryCollection( MailItem owner, IDictionary<int, MailCategory> collection )
			: base( owner.Account.Connection, collection )
		{
			this.owner = owner;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public override string ToString()
		{
			return string.Join( "; ", this );
		}

		#endregion
	}
}
