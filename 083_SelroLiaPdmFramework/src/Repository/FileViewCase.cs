/*
 * An obsolete command that is never shown or enabled and does nothing, plus plain list types for
 * file reader factories and open-file handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelroLia.PdmFramework.Repository
{
	[Obsolete("Will be removed in next version. To work with commands use IPdmCommand interface.")]
	public class HiddenCommand : IRepositoryCommand
	{
		public void Handler(IRepositoryItem item, IExplorerView control)
		{
		}

		/// <summary>
		/// Enable and Show both return false, so the command stays hidden and inert; Name gives an
		/// empty string and Icon gives null.
		/// </summary>
		public bool Enable(IRepositoryItem item, IExplorerView control)
		{
			return false;
		}

		public bool Show(IRepositoryItem item, IExplorerView control)
		{
			return false;
		}

		public string Name(IRepositoryItem item, IExplorerView control)
		{
			return "";
		}

		public Icon Icon(IRepositoryItem item, IExplorerView control)
		{
			return null;
		}
	}

	public class FileReaderFactoryCollection : List<FileReaderFactory>
	{
	}

	public class OpenFileHandlerCollection : List<OpenFileHandler>
	{
	}
}
