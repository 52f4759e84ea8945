/*
 * Holds the name of a root folder to create. Two such objects are equal exactly when their
 * FolderName strings are equal, and the hash follows the same name, with 0 for null.
 */
using System;

using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода создания корневой папки
	// </summary>
	class CreateRootFolderArgs : EmailBaseArgs
	{
		public string FolderName { get; set; }

		public override bool Equals(object obj)
		{
			var arg = obj as CreateRootFolderArgs;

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
