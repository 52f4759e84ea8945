/*
 * Describes fetching messages by uid from one folder, with a header-only switch, a
 * CancellationToken, a callback that takes a MailMessage and a token, and a NotLoadedUids array.
 * Equality and hash ignore OnlyHeaders, Token, the callback and NotLoadedUids, and compare only
 * FolderName and the ordered uid values.
 */
using System;
using System.Linq;
using System.Threading;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода получения сообщений по uid
	// </summary>
	class GetMessagesArgs : EmailBaseArgs
	{
		public bool OnlyHeaders { get; set; }
		public string FolderName { get; set; }
		public int[] Uids { get; set; }
		public int[] NotLoadedUids { get; set; }
		public CancellationToken Token { get; set; }
		public Action<MailMessage, CancellationToken> ResultAction { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as GetMessagesArgs;

			if (arg == null)
				return base.Equals(obj);

			if (arg.FolderName == FolderName)
			{
				if (arg.Uids == null && Uids == null)
					return true;

				if (arg.Uids == null && Uids != null || arg.Uids != null && Uids == null || arg.Uids.Length != Uids.Length)
					return false;
			}
			else
				return false;

			return arg.Uids.SequenceEqual(Uids);
		}

		public override int GetHashCode()
		{
			// The folder hash and the array hash are XORed, and a null array adds 0 while an empty
			// one adds 17.
			return (FolderName != null ? FolderName.GetHashCode() : 0) ^ GetArrayHashCode(Uids);
		}
	}
}
