/*
 * Lets an object report its repository file type through one read-only property.
 */
using System;

namespace SelroLia.PdmFramework.Repository
{
	#region - IFileType -

	public interface IFileType
	{
		RepositoryFileType Type { get; }
	}

	#endregion
}
