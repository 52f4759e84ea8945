/*
 * Walks a repository folder tree and applies one working-copy operation to each item. Every method
 * follows the same pattern: list the folder's items, act on those that are IWorkingCopy, and
 * descend into other items only when all is true. RepositoryException from listing or from any
 * single item is swallowed, so one failure never stops the rest of the walk. The remove and delete
 * walks also delete the local directory once it is empty. DeleteFromRepositoryFolder then lists
 * the items again and deletes the folder itself only if nothing is left.
 */
using System;
using System.IO;
using System.Linq;

namespace SelroLia.PdmFramework.Repository
{
	public static class RepositoryTools
	{
		public static void CheckOutFolder(IRepositoryFolder folder, bool all, bool update)
		{
			if (folder == null)
				return;
			// Stays null if GetItems throws, and the method then returns without doing anything.
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			if (items == null)
				return;
			foreach (var item in items)
			{
				var wc = item as IWorkingCopy;
				if (wc != null)
				{
					try
					{
						wc.OpenForEdit(true, true, update, false);
					}
					catch (RepositoryException)
					{
					}
				}
				else if (all)
				{
					// An item that is neither a working copy nor a folder becomes null here, and
					// the recursive call returns at once on its null guard.
					CheckOutFolder(item as IRepositoryFolder, all, update);
				}
			}
		}

		public static void CheckInFolder(IRepositoryFolder folder, bool all, string comment, bool unlock, bool recursive, bool remove)
		{
			if (folder == null)
				return;
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			if (items == null)
				return;

			foreach (var item in items)
			{
				var wc = item as IWorkingCopy;
				if (wc != null)
				{
					try
					{
						wc.Submit(comment, unlock, recursive, remove, false);
					}
					catch (RepositoryException)
					{
					}
				}
				else if (all)
				{
					CheckInFolder(item as IRepositoryFolder, all, comment, unlock, recursive, remove);
				}
			}
		}

		public static void UndoChekOutFolder(IRepositoryFolder folder, bool all, bool recursive, bool remove)
		{
			if (folder == null)
				return;
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			if (items == null)
				return;

			foreach (var item in items)
			{
				var wc = item as IWorkingCopy;
				if (wc != null)
				{
					try
					{
						wc.UndoCheckOut(remove, recursive, false);
					}
					catch (RepositoryException)
					{
					}
				}
				else if (all)
				{
					UndoChekOutFolder(item as IRepositoryFolder, all, recursive, remove);
				}
			}
		}

		public static void RemoveFromWorkingFolder(IRepositoryFolder folder, bool all, bool recursive)
		{
			if (folder == null)
				return;
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			if (items == null)
				return;

			foreach (var item in items)
			{
				var wc = item as IWorkingCopy;
				if (wc != null)
				{
					try
					{
						wc.Remove(recursive, false);
					}
					catch (RepositoryException)
					{
					}
				}
				else if (all)
				{
					RemoveFromWorkingFolder(item as IRepositoryFolder, all, recursive);
				}
			}

			// This runs after the children are handled, so the directory goes only if nothing is
			// left in it. A file whose Remove threw keeps the directory.
			var loc = folder.GetLocation().Path;
			if (loc != null && Directory.Exists(loc) && Directory.GetFiles(loc).Count() == 0 && Directory.GetDirectories(loc).Count() == 0)
			{
				Directory.Delete(loc);
			}
		}



		/// <summary>
		/// Returns true only when this folder itself was deleted. The results of the recursive
		/// calls are ignored, and the re-listing below decides instead.
		/// </summary>
		public static bool DeleteFromRepositoryFolder(IRepositoryFolder folder, bool all, bool remove)
		{
			if (folder == null)
				return false;
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			// A failed listing does not end the method here, so the directory cleanup and the
			// re-check below still run.
			if (items != null)
			{
				foreach (var item in items)
				{
					var wc = item as IWorkingCopy;
					if (wc != null)
					{
						try
						{
							wc.Delete(remove, false);
						}
						catch (RepositoryException)
						{
						}
					}
					else if (all)
					{
						DeleteFromRepositoryFolder(item as IRepositoryFolder, all, remove);
					}
				}
			}

			if (remove)
			{
				var workLocation = folder.GetLocation().Path;
				if (workLocation != null)
				{
					if (Directory.Exists(workLocation))
					{
						if (Directory.GetFiles(workLocation).Count() == 0 && Directory.GetDirectories(workLocation).Count() == 0)
						{
							Directory.Delete(workLocation);
						}
					}
				}
			}
			try
			{
				// The deletions above may have emptied the folder, so the items are listed again.
				// If this call throws, items still holds the first listing and the decision uses
				// that count.
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}
			// A folder that still has one child it could not delete gives Count 1, so it is kept
			// and the method returns false.
			if (items != null && items.Count == 0)
			{
				folder.Delete(remove, false);
				return true;
			}
			else
			{
				return false;
			}
		}

		public static void SyncFolder(IRepositoryFolder folder, bool all, bool recursive, bool update)
		{
			if (folder == null)
				return;
			RepositoryItemCollection items = null;
			try
			{
				items = folder.GetItems();
			}
			catch (RepositoryException)
			{
			}

			if (items == null)
				return;

			foreach (var item in items)
			{
				var wc = item as IWorkingCopy;
				if (wc != null)
				{
					try
					{
						// The recursive and update flags are passed through to Copy unchanged.
						wc.Copy(recursive, update);
					}
					catch (RepositoryException)
					{
					}
				}
				else if (all)
				{
					SyncFolder(item as IRepositoryFolder, all, recursive, update);
				}
			}
		}
	}
}
