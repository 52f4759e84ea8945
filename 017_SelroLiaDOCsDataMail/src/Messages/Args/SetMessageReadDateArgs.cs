/*
 * Holds a read-flag change for uids in a folder. Equality needs the very same Uids array instance,
 * since == on arrays compares references, plus an equal Folder and IsRead, and the hash combines
 * these same three values.
 */
using System;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода записывания прочтения письма от имени пользователя
	// </summary>
	class SetMessageReadDateArgs : EmailBaseArgs
	{
		public string Folder { get; set; }
		public int[] Uids { get; set; }
		public bool IsRead { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as SetMessageReadDateArgs;

			if (arg == null)
				return base.Equals(obj);

			return arg.Uids == Uids && arg.Folder == Folder && arg.IsRead == IsRead;
		}

		public override int GetHashCode()
		{
			return Uids.GetHashCode() ^ Folder.GetHashCode() ^ IsRead.GetHashCode();
		}
	}
}
