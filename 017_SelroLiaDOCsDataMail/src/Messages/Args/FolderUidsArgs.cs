/*
 * Holds a folder name and the uid list found for it. Equality and hash use only FolderName, so two
 * objects for one folder are equal whatever their Uids hold.
 */
using System;
using System.Collections.Generic;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода получения вычисления Uid сообщений в папке
	// </summary>
	class FolderUidsArgs : EmailBaseArgs
	{
		public string FolderName { get; set; }
		public List<int> Uids { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as FolderUidsArgs;

			if (arg == null)
				return base.Equals(obj);

			return arg.FolderName == FolderName;
		}

		public override int GetHashCode()
		{
			// A null name hashes to 0.
			return FolderName != null ? FolderName.GetHashCode() : 0;
		}
	}
}
