using System;

namespace SelroLia.PdmFramework.Repository
{
	/// <summary>
	/// Error of a repository operation on a folder or working copy (RepositoryTools skips the item).
	/// </summary>
	public class RepositoryException : Exception
	{
	}
}
