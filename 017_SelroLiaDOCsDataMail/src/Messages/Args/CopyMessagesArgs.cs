/*
 * Holds one move request: the source and target folders, the uids to move and a MovedUids result.
 * Two requests are equal when both folder names match and the Uids arrays hold the same values in
 * the same order, or are both null.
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
	// Аргументы для метода перемещения сообщения
	// </summary>
	class CopyMessagesArgs : EmailBaseArgs
	{
		public int[] Uids { get; set; }
		public string FromFolder { get; set; }
		public string ToFolder { get; set; }
		public int[] MovedUids { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as CopyMessagesArgs;
			
			if (arg == null)
				return base.Equals(obj);

			if (arg.FromFolder == FromFolder && arg.ToFolder == ToFolder)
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
			// For example, Uids {5,7} hash to (17*23+5)*23+7 = 9115 before the XOR with the two
			// folder hashes.
			return (FromFolder != null ? FromFolder.GetHashCode() : 0) ^ (ToFolder != null ? ToFolder.GetHashCode() : 0) ^ GetArrayHashCode(Uids);
		}
	}
}
