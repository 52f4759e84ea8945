/*
 * Holds a request to delete uids in one folder, with DeletedMessages for the result. Equality
 * needs the same FolderName and the same uid values in order, and two null Uids arrays also count
 * as equal.
 */
using System;
using System.Linq;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода удаления сообщений
	// </summary>
	class DeleteMessagesArgs : EmailBaseArgs
	{
		public string FolderName { get; set; }
		public int[] Uids { get; set; }
		public int[] DeletedMessages { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as DeleteMessagesArgs;

			if (arg == null)
				return base.Equals(obj);

			if (arg.FolderName == FolderName)
			{
				if (arg.Uids == null && Uids == null)
					return true;
				
				// Once the both-null case is past, a single null array or a difference in length
				// ends the check before SequenceEqual runs.
				if (arg.Uids == null && Uids != null || arg.Uids != null && Uids == null || arg.Uids.Length != Uids.Length)
					return false;
			}
			else
				return false;

			return arg.Uids.SequenceEqual(Uids);
		}

		public override int GetHashCode()
		{
			return (FolderName != null ? FolderName.GetHashCode() : 0) ^ GetArrayHashCode(Uids);
		}
	}
}
