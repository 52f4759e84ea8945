/*
 * Names one attachment by folder, message uid and attachment index, and carries the downloaded
 * bytes back in Data. Equality stays by reference.
 */
using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода скачивания вложения
	// </summary>
	class DownloadFileArgs : EmailBaseArgs
	{
		public string Folder { get; set; }
		public byte[] Data { get; set; }
		public int Uid { get; set; }
		public int AttachmentIndex { get; set; }
	}
}
