/*
 * Carries one append request: the message, the target mailbox and an int Result slot. Two requests
 * are equal only when they share the same Message instance and an equal Mailbox name.
 */
using System;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода добавления нового сообщения
	// </summary>
	class AppendMailArgs : EmailBaseArgs
	{
		public MailMessage Message { get; set; }

		public string Mailbox { get; set; }

		public int Result { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as AppendMailArgs;

			// Any other object falls back to reference equality.
			if (arg == null)
				return base.Equals(obj);

			return ReferenceEquals(arg.Message, Message) && arg.Mailbox == Mailbox;
		}

		public override int GetHashCode()
		{
			return (Message != null ? Message.GetHashCode() : 0) ^ (Mailbox != null ? Mailbox.GetHashCode() : 0);
		}
	}
}
