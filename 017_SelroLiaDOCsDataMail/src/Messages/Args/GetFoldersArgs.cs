using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода получения списка папок
	// </summary>
	class GetFoldersArgs : EmailBaseArgs
	{
		/// <summary>
		/// Output that receives the folder names.
		/// </summary>
		public string[] Result { get; set; }
		public bool OnlyCheckFolders { get; set; }
	}
}
