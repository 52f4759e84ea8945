/*
 * Describes a repository folder. It is an item that lists its child items, reports whether it is
 * empty and creates subfolders. It can also add, copy or create content, and the asynchronous
 * variants take an AsyncCallback.
 */
using System;

namespace SelroLia.PdmFramework.Repository
{
	#region - IRepositoryFolder -

	public interface IRepositoryFolder : IRepositoryItem, IEquatable<IRepositoryItem>
	{
		RepositoryItemCollection GetItems();

		Boolean IsEmpty { get; }

        IRepositoryFolder AddNewFolder(String name);

		IWorkingCopy Add(AbsolutePath path, Boolean recursive);
		void AddAsync(AbsolutePath path, Boolean recursive, AsyncCallback callback);
		void Copy(Boolean recursive, Boolean update);
		void CopyAsync(Boolean recursive, Boolean update, AsyncCallback callback);
		void CreateDirectory(Boolean recursive);
	}

	#endregion
}
