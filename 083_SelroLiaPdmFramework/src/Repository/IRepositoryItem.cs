using System;
using System.Drawing;

namespace SelroLia.PdmFramework.Repository
{
	#region - IRepositoryItemID -

	/// <summary>
	/// Identity of a repository item. It is compared through its own Equals overload, not through
	/// object equality.
	/// </summary>
	public interface IRepositoryItemID
	{
		Boolean Equals(IRepositoryItemID other);
	}

	#endregion

	#region - IRepositoryItem -

	/// <summary>
	/// IRepositoryItem Interface.
	/// </summary>
	public interface IRepositoryItem : IEquatable<IRepositoryItem>
	{
		/// <summary>
		/// Returns the name of item.
		/// </summary>
        /// <value>The name of item.</value>
		String Name { get; }

		/// <summary>
		/// Returns the icon of item.
		/// </summary>
		/// <value>The icon.</value>
        Icon Icon { get; }

        /// <summary>
        /// Returns the parent folder of item.
        /// </summary>
        /// <returns>The parent folder of item.</returns>
        IRepositoryFolder GetParentFolder();

        /// <summary>
        /// Author, Comment and Date describe the item as stored in the repository.
        /// </summary>
        String Author { get; }
        String Comment { get; }
        DateTime Date { get; }

        /// <summary>
        /// Location of the item in the file system, as opposed to its parent folder in the
        /// repository.
        /// </summary>
        IFileSystemPath GetLocation();
       
		/// <summary>
		/// Delete takes two flags: remove and check. DeleteAsync takes the same flags plus a
		/// callback.
		/// </summary>
		void Delete(Boolean remove, Boolean check);
		void DeleteAsync(Boolean remove, Boolean check, AsyncCallback callback);
	}

	#endregion
}
