/*
 * Pairs a message's folder and uid with the outputs of a body download: the body text, an HTML
 * flag and the HTML image attachments.
 */
using ChilkatExt.Imap;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Streaming;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail.Messages.Args
{
	// <summary>
	// Аргументы для метода скачивания тела сообщения
	// </summary>
	class DownloadBodyArgs : EmailBaseArgs
	{
		public string Folder { get; set; }
		public int Uid { get; set; }
		public string Body { get; set; }
		public bool IsHtmlBody { get; set; }
		public FileAttachment[] HtmlImages { get; set; }
	}
}
