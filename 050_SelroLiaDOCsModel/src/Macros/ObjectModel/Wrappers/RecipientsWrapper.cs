using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Wrappers
{
	/// <summary>
	/// The users among the addresses of a mail message's address list; adding and removing act on
	/// that list.
	/// </summary>
	internal sealed class RecipientsWrapper : IEnumerable<User>
	{
		private readonly MailAddressCollection _addresses;

		public RecipientsWrapper(MailAddressCollection addresses)
		{
			_addresses = addresses;
		}

		public void Add(User user)
		{
			_addresses.Add(new MailUser(user));
		}

		/// <summary>
		/// Removes the user's address (addresses are equal by name and kind); false when the list
		/// has none.
		/// </summary>
		public bool Remove(User user)
		{
			return _addresses.Remove(new MailUser(user));
		}

		public IEnumerator<User> GetEnumerator()
		{
			return _addresses.OfType<MailUser>().Select(address => address.User).Where(user => user != null).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
