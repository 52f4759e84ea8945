using System;

namespace SelroLia.PdmFramework.Repository
{
	/// <summary>
	/// A path held as a string (StringPath, and IFileSystemPath for file-system paths).
	/// </summary>
	public interface IPath
	{
		String Path { get; }
	}
}
