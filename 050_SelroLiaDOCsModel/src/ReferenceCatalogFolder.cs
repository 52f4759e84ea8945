/*
 * Keeps an in-memory tree of reference-catalog folders in step with the server. The public
 * mutators (create, rename, delete, move) each validate first, then call the server, and only
 * after that call returns change the local tree, so a failed call leaves the tree as it was.
 * Validation requires an administrator connection, and catalog root folders cannot be deleted or
 * moved. Sibling lists are re-sorted by Name after each mutation. The internal members let the
 * catalog build the tree: Initialize, AddFolder, AddReference and Sort.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Папка каталога справочников.
	/// </summary>
	public sealed class ReferenceCatalogFolder : GuidDomainObject, IComparable<ReferenceCatalogFolder>
	{
		#region – Fields –

		private int _id;
		private Guid _guid;
		private String _name;
		/// <summary>
		/// Sorted by Name through CompareTo after create, rename and move; AddFolder does not sort,
		/// so the caller is expected to call Sort afterwards.
		/// </summary>
		private List<ReferenceCatalogFolder> _folders;
		private List<ReferenceInfo> _references;
		private ReferenceCatalog _catalog;
		/// <summary>
		/// Null for the catalog root and for a folder that has been deleted.
		/// </summary>
		private ReferenceCatalogFolder _parent;
		#endregion

		#region – Constructors –

		internal ReferenceCatalogFolder(ReferenceCatalog catalog, Data.ReferenceCatalogFolder source)
		{
			_catalog = catalog;
			Initialize(source);
		}

		#endregion

		#region – Properties –

		/// <summary>
		/// Каталог справочников, состоящих из объектов.
		/// </summary>
		public ReferenceCatalog Catalog => _catalog;

		/// <summary>
		/// Идентификатор папки.
		/// </summary>
		public override Int32 Id => _id;

		/// <summary>
		/// Глобальный идентификатор папки.
		/// </summary>
		public override Guid Guid => _guid;

		/// <summary>
		/// Родительская папка. Если свойство не задано (<see langword="null"/>),
		/// то папка является корневой.
		/// </summary>
		public ReferenceCatalogFolder Parent => _parent;

		/// <summary>
		/// Список дочерних папок.
		/// </summary>
		public ReadOnlyCollection<ReferenceCatalogFolder> Folders => _folders.AsReadOnly();

		/// <summary>
		/// Полное наименование папки с учетом вложенности.
		/// </summary>
		public String FullName
		{
			get
			{
				// The root has an empty full name, and direct children of the root show only their
				// own name. For root > "A" > "B", B yields A.FullName + "\" + "B", which is "A\B".
				if (Parent == null)
					return String.Empty;

				if (Parent != Catalog.RootFolder)
					return Parent.FullName + @"\" + Name;

				return Name;
			}
		}

		/// <summary>
		/// Список ссылок на справочники, входящие в папку.
		/// </summary>
		public ReadOnlyCollection<ReferenceInfo> References => _references.AsReadOnly();

		/// <summary>
		/// Наименование папки.
		/// </summary>
		public String Name => _name;
		#endregion

		#region – Methods –

		#region CreateFolder

		/// <summary>
		/// Создать папку в данной папке.
		/// </summary>
		/// <param name="name">Наименование папки.</param>
		public ReferenceCatalogFolder CreateFolder(String name)
		{
			// Checks the name rules and administrator rights, and rejects a name already used by a
			// sibling, compared case-insensitively, so "Docs" clashes with "docs".
			ValidateCreateFolder(name);

			var folder = new Data.ReferenceCatalogFolder
			{
				Name = name,
				ParentId = _id,
			};

			// The server assigns the key, and it must be stored before the model object is built,
			// because Initialize reads Key.Id and Key.Guid.
			folder.Key = _catalog.Connection.Server.SaveReferenceCatalogFolder(folder, null);

			// The object initializer sets the private parent after the constructor runs. This is
			// possible because the code is inside the same class.
			var child = new ReferenceCatalogFolder(_catalog, folder) {_parent = this};

			_folders.Add(child);
			// Re-sorts so the new child takes its place by name rather than staying at the end.
			_folders.Sort();

			return child;
		}

		public async Task<ReferenceCatalogFolder> CreateFolderAsync(String name, CancellationToken token = default)
		{
			ValidateCreateFolder(name);

			var folder = new Data.ReferenceCatalogFolder
			{
				Name = name,
				ParentId = _id,
			};

			folder.Key = await _catalog.Connection.Server.SaveReferenceCatalogFolderAsync(folder, token).ConfigureAwait(false);

			var child = new ReferenceCatalogFolder(_catalog, folder) { _parent = this };

			_folders.Add(child);
			_folders.Sort();

			return child;
		}
		#endregion

		#region Rename

		/// <summary>
		/// Переименовать папку.
		/// </summary>
		/// <param name="name">Имя папки.</param>
		public void Rename(String name)
		{
			ValidateFoldersName(name);

			// This is an ordinal equality check, so a change of case alone ("a" to "A") still goes
			// to the server.
			if (_name == name)
				return;

			var folder = new Data.ReferenceCatalogFolder
			{
				Key = GetServerKey(),
				ParentId = Parent.Id,
				Name = name,
			};

			// The record carries the current parent id, so the folder stays where it is and only
			// its name changes.
			_ = _catalog.Connection.Server.SaveReferenceCatalogFolder(folder, null);

			// The local name changes only after the server call returns. The parent's list is then
			// re-sorted, because ordering depends on Name.
			_name = name;
			_parent._folders.Sort();
		}

		/// <summary>
		/// Переименовать папку в асинхронном режиме.
		/// </summary>
		/// <param name="name">Имя папки.</param>
		public async Task RenameAsync(String name, CancellationToken token = default)
		{
			ValidateFoldersName(name);

			if (_name == name)
				return;

			var folder = new Data.ReferenceCatalogFolder
			{
				Key = GetServerKey(),
				ParentId = Parent.Id,
				Name = name,
			};

			await _catalog.Connection.Server.SaveReferenceCatalogFolderAsync(folder, token).ConfigureAwait(false);

			_name = name;
			_parent._folders.Sort();
		}
		#endregion

		#region Delete

		/// <summary>
		/// Удалить папку со всеми вложенными папками.
		/// </summary>
		public void Delete()
		{
			// Walks the whole subtree and throws if any folder in it holds references, so no
			// server call happens for a non-empty branch.
			ValidateDeleteFolder(this);

			// The server deletes run children-first. Only this folder is then detached from its
			// parent's list; the descendants keep their own lists.
			DeleteFolderWithChildren();
			_parent._folders.Remove(this);

			_parent = null;
		}

		/// <summary>
		/// Удалить папку со всеми вложенными папками в асинхронном режиме.
		/// </summary>
		public async Task DeleteAsync(CancellationToken token = default)
		{
			ValidateDeleteFolder(this);

			await DeleteFolderWithChildrenAsync(token).ConfigureAwait(false);
			_parent._folders.Remove(this);

			_parent = null;
		}
		#endregion

		#region MoveTo

		/// <summary>
		/// Переместить папку.
		/// </summary>
		/// <param name="newParent">Новая папка.</param>
		public void MoveTo(ReferenceCatalogFolder newParent)
		{
			// A false result means the folder is already under newParent, and the move is skipped
			// without calling the server.
			if (!ValidateFolderToMove(newParent))
				return;

			_catalog.Connection.Server.MoveReferenceCatalogFolder(
				folderId: _id,
				newParentFolderId: newParent.Id,
				context: new ModelCallContext(
					onFault: (type, ex) =>
					{
						// Turns the server's self-insertion fault into the same ArgumentException
						// that local validation throws, so callers see one exception type.
						if (type == FaultType.MovingCatalogFolderInItselfError)
							throw new ArgumentException(Strings.Messages.InsertFolderInInselfError, nameof(newParent));
					}));

			// The local tree is rewired only after the server accepts the move.
			_parent._folders.Remove(this);

			_parent = newParent;

			newParent._folders.Add(this);
			newParent._folders.Sort();
		}

		/// <summary>
		/// Переместить папку в новую в асинхронном режиме.
		/// </summary>
		/// <param name="newParent">Новая папка.</param>
		public async Task MoveToAsync(ReferenceCatalogFolder newParent, CancellationToken token = default)
		{
			if (!ValidateFolderToMove(newParent))
				return;

			await _catalog.Connection.Server.MoveReferenceCatalogFolderAsync(
				folderId: _id,
				newParentFolderId: newParent.Id,
				context: new ModelCallContext(
					token: token,
					onFault: (type, ex) =>
					{
						if (type == FaultType.MovingCatalogFolderInItselfError)
							throw new ArgumentException(Strings.Messages.InsertFolderInInselfError, nameof(newParent));
					}))
				.ConfigureAwait(false);

			_parent._folders.Remove(this);

			_parent = newParent;

			newParent._folders.Add(this);
			newParent._folders.Sort();
		}
		#endregion

		/// <summary>
		/// Определить содержит ли текущий экземпляр, или его любая дочерняя папка, данную папку.
		/// </summary>
		/// <param name="folder">Папка для поиска.</param>
		public Boolean Contains(ReferenceCatalogFolder folder)
		{
			// A depth-first search over all descendants. The folder itself is not counted, so
			// a.Contains(a) is false unless a appears among its own descendants.
			return _folders.Contains(folder) || _folders.Any(f => f.Contains(folder));
		}

		/// <summary>
		/// Определить содержит ли текущий экземпляр, или его любая дочерняя папка, хотя бы одну ссылку.
		/// </summary>
		public Boolean ContainsReferences()
		{
			// True as soon as this folder or any descendant holds at least one reference.
			return _references.Count > 0 || _folders.Any(f => f.ContainsReferences());
		}

		public override string ToString()
		{
			return Name;
		}

		public Int32 CompareTo(ReferenceCatalogFolder other)
		{
			// Culture-sensitive comparison of names. A null other yields a positive result, so
			// null entries sort first.
			return String.Compare(Name, other?.Name);
		}

		public Boolean IsEmpty()
		{
			// Empty means no references anywhere in the subtree; child folders that are themselves
			// empty do not count as content.
			if (this.References.Count == 0 && Folders.Count == 0)
				return true;

			if (this.References.Count > 0)
				return false;

			foreach (ReferenceCatalogFolder subFolder in Folders)
			{
				if (!subFolder.IsEmpty())
					return false;
			}

			return true;
		}
		#endregion

		#region – Internal –

		#region Initialize

		internal void Initialize(Data.ReferenceCatalogFolder source)
		{
			_id = source.Key.Id;
			_guid = source.Key.Guid;
			_name = source.Name;

			// Creates fresh lists, so calling Initialize again drops any children and references
			// added earlier.
			_folders = new List<ReferenceCatalogFolder>();
			_references = new List<ReferenceInfo>();
		}
		#endregion

		#region Add

		internal void AddFolder(ReferenceCatalogFolder folder)
		{
			// Replaces an existing child with the same Id instead of adding a duplicate, then
			// re-parents the folder to this one.
			Int32 index = _folders.FindIndex(f => f.Id == folder.Id);

			if (index >= 0)
				_folders.RemoveAt(index);

			_folders.Add(folder);
			folder._parent = this;
		}

		internal void AddReference(ReferenceInfo reference)
		{
			_references.Add(reference);
		}
		#endregion

		#region Remove

		internal void RemoveReference(ReferenceInfo reference)
		{
			_references.Remove(reference);
		}
		#endregion

		#region Sort

		/// <summary>
		/// Lets the caller sort once after adding many items through AddFolder or AddReference.
		/// </summary>
		internal void Sort(Boolean references, Boolean folders)
		{
			if (references)
				_references.Sort();

			if (folders)
				_folders.Sort();
		}
		#endregion

		#endregion

		#region – Utils –

		#region CreateFolder

		private void ValidateCreateFolder(String name)
		{
			ValidateFoldersName(name);

			if (Folders.Any(f => String.Compare(f.Name, name, true) == 0))
				throw new ArgumentException(String.Format(Strings.Messages.CatalogFolderExistsError, name, Name), nameof(name));
		}
		#endregion

		#region Rename

		private void ValidateFoldersName(String name)
		{
			// A whitespace-only name is reported as an ArgumentNullException, just like null.
			if (String.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException(nameof(name), Strings.Messages.FolderNameIsEmptyError);

			// The administrator check comes after the empty-name check, so an empty name is
			// reported first even for non-administrators.
			if (!_catalog.Connection.IsAdministrator)
				throw new InvalidOperationException(Strings.Messages.ReferenceCatalogChangingDenied);
			
			// Only the space character is tested here, so " a" and "a " are rejected.
			if (name[0] == ' ' || name[name.Length - 1] == ' ')
				throw new ArgumentException(Strings.Messages.FolderNameStartsOrEndsWithWhiteSpace, nameof(name));
		}
		#endregion

		#region MoveTo

		private Boolean ValidateFolderToMove(ReferenceCatalogFolder newParent)
		{
			if (newParent == null)
				throw new ArgumentNullException(nameof(newParent));

			// This check comes before the administrator check, so moving into the current parent
			// returns quietly even for non-administrators.
			if (_parent == newParent)
				return false;

			if (!Catalog.Connection.IsAdministrator)
				throw new InvalidOperationException(Strings.Messages.ReferenceCatalogChangingDenied);

			// Rejects moving the root, moving a folder into itself, and moving it into one of its
			// own descendants, which would create a cycle.
			if (this == _catalog.RootFolder || this == newParent || Contains(newParent))
				throw new ArgumentException(Strings.Messages.InsertFolderInInselfError, nameof(newParent));

			return true;
		}
		#endregion

		#region Delete

		private void ValidateDeleteFolder(ReferenceCatalogFolder folder)
		{
			if (folder == _catalog.RootFolder)
				throw new ArgumentException(Strings.Messages.RemoveRootFolderError, nameof(folder));

			if (!_catalog.Connection.IsAdministrator)
				throw new InvalidOperationException(Strings.Messages.ReferenceCatalogChangingDenied);

			// Any folder in the subtree that holds references blocks the whole delete.
			if (folder.References.Count > 0)
				throw new ArgumentException(Strings.Messages.RemoveFolderWithChildsError, nameof(folder));

			foreach (ReferenceCatalogFolder child in folder.Folders)
				ValidateDeleteFolder(child);
		}

		private void DeleteFolderWithChildren()
		{
			// Children are deleted on the server before their parent. If a call fails part-way,
			// the earlier deletions stay done on the server while the local tree is unchanged.
			foreach (ReferenceCatalogFolder child in Folders)
				child.DeleteFolderWithChildren();

			_catalog.Connection.Server.DeleteReferenceCatalogFolder(GetServerKey(), null);
		}

		private async Task DeleteFolderWithChildrenAsync(CancellationToken cancellationToken)
		{
			foreach (ReferenceCatalogFolder child in Folders)
				await child.DeleteFolderWithChildrenAsync(cancellationToken).ConfigureAwait(false);

			await _catalog.Connection.Server.DeleteReferenceCatalogFolderAsync(GetServerKey(), cancellationToken).ConfigureAwait(false);
		}
		#endregion

		#endregion
	}
}
