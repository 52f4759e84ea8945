/*
 * Declares what an implementer must supply: folder paths, server, client view id, a web-server
 * flag, and per-file answers on checkout, overwriting and duplicates.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;

namespace SelroLia.DOCs.FileServerClient
{
	public interface IFileServerCallback
	{
		string WorkingFolder { get; }

		string ActualFolder { get; }

		string Server { get; }

		int ClientViewId { get; }

		bool IsCheckedOut(int fileId);

		bool IsCheckedOut(int fileId, out bool forDelete);

		bool CanOverwriteFile(string filePath);

		bool IsWebServer { get; }

		bool AllowDuplicateFile(int fileId);
	}
}
