using System;
using System.IO;
using System.Windows.Forms;

namespace SelroLia.PdmFramework.Repository
{
	#region - IFileSystemPath -

	/// <summary>
	/// A path in the file system. Path holds the full path to a directory or a file.
	/// </summary>
	public interface IFileSystemPath : IPath
	{
        /// <summary>
        /// Возвращает полный путь к каталогу или файлу.
        /// </summary>
		String Path { get; }
	}

	#endregion
}
