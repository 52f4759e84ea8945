using System;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// An e-mail address outside DOCs, with an optional display name. The server keeps it as the
	/// address text ("Name" &lt;address&gt;), which the mail exchange parses when sending.
	/// </summary>
	public class EMailAddress : MailAddress
	{
		private readonly System.Net.Mail.MailAddress _address;

		/// <summary>
		/// The address may carry a display name ("Name &lt;address&gt;"); a text that is no
		/// address throws <see cref="FormatException"/>.
		/// </summary>
		public EMailAddress(string address)
		{
			if (address == null)
				throw new ArgumentNullException(nameof(address));

			_address = new System.Net.Mail.MailAddress(address.Trim());
		}

		public EMailAddress(string address, string displayName)
		{
			if (address == null)
				throw new ArgumentNullException(nameof(address));

			_address = new System.Net.Mail.MailAddress(address.Trim(), displayName);
		}

		/// <summary>
		/// The bare address (user@host).
		/// </summary>
		public string Address => _address.Address;

		public string DisplayName => _address.DisplayName;

		/// <summary>
		/// The address with its display name, as it is sent.
		/// </summary>
		public override string Name => _address.ToString();

		public override string Email => _address.Address;

		internal override Data.Mail.MailAddress ToServerAddress(MessageAddressType type)
		{
			return new Data.Mail.MailAddress { Name = Name, Type = type };
		}

		/// <summary>
		/// Addresses are equal when the bare addresses are, whatever the case and display names.
		/// </summary>
		protected override bool Equals(MailAddress a)
		{
			return a is EMailAddress other && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Address);
		}
	}
}
