/*
 * Holds the name of a folder to delete. Equality and hash depend only on FolderName, so two
 * requests for one folder match, and a null name hashes to 0.
 */
using System;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода удаления корневой папки
	// </summary>
	class DeleteFolderArgs : EmailBaseArgs
	{
		public string FolderName { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as DeleteFolderArgs;

			if (arg == null)
				return base.Equals(obj);

			return arg.FolderName == FolderName;
		}

		public override int GetHashCode()
		{
			return FolderName != null ? FolderName.GetHashCode() : 0;
		}
	}
}
