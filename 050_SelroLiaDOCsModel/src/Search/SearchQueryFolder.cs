/*
 * Models the tree of search-query folders held on the server. GetRootFolders builds the whole tree
 * from one flat server list. Each folder fetches its queries only on the first read of Queries.
 * New folders go under an already saved parent and are stored with Save. Delete first removes
 * every subfolder and then the folder itself. Parent links, child lists and the query cache are
 * kept in step by these methods and by SearchQuery, which calls AddQuery and RemoveQuery.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SelroLia.DOCs.Resources.Strings;

using DataFilterFolder = SelroLia.DOCs.Data.Search.FilterFolder;
using DataGuidKey = SelroLia.DOCs.Data.GuidKey;

namespace SelroLia.DOCs.Model.Search
{
	public class SearchQueryFolder : GuidDomainObject
	{
		private int _id;
		private Guid _guid;
		private string _name;
		private readonly List<SearchQueryFolder> _folders = new List<SearchQueryFolder>();
		/// <summary>
		/// Null until the first read of Queries loads it from the server. A folder made by the
		/// public constructor starts with an empty list instead, since nothing is stored for it
		/// yet.
		/// </summary>
		private List<SearchQuery> _queries;

		public SearchQueryFolder(SearchQueryFolder parentFolder)
		{
			if (parentFolder == null)
				throw new ArgumentNullException(nameof(parentFolder));
			// The parent must already be saved, because Save takes ParentId from the parent's Id.
			if (parentFolder.IsAdded)
				throw new ArgumentException(nameof(parentFolder));

			Connection = parentFolder.Connection;

			_guid = Guid.NewGuid();
			ParentFolder = parentFolder;
			IsPrivate = parentFolder.IsPrivate;
			_queries = new List<SearchQuery>();
		}

		internal SearchQueryFolder(ServerConnection connection, DataFilterFolder folder)
		{
			Connection = connection;
			_id = folder.Key.Id;
			_guid = folder.Key.Guid;
			_name = folder.Name;
			// _queries stays null for lazy loading, and ParentFolder is left unset for
			// GetRootFolders to link afterwards.
			IsPrivate = folder.UserId > 0;
		}

		public static List<SearchQueryFolder> GetRootFolders(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var folders = new List<SearchQueryFolder>(2);
			var dataFolders = connection.Server.GetFilterFolders(Texts.PrivateSearchQueries);

			// The first pass indexes each folder by id and collects those with ParentId 0 as
			// roots. A duplicate id makes Add throw.
			var dictionary = new Dictionary<int, SearchQueryFolder>(dataFolders.Count);
			foreach (var dataFolder in dataFolders)
			{
				var folder = new SearchQueryFolder(connection, dataFolder);
				dictionary.Add(folder.Id, folder);
				if (dataFolder.ParentId == 0)
					folders.Add(folder);
			}

			foreach (var dataFolder in dataFolders)
			{
				// A folder whose parent id is not in the list ends up neither a root nor a child,
				// so it cannot be reached from the result.
				if (dataFolder.ParentId > 0 && dictionary.TryGetValue(dataFolder.ParentId, out var parentFolder))
				{
					var childFolder = dictionary[dataFolder.Key.Id];
					childFolder.ParentFolder = parentFolder;
					parentFolder._folders.Add(childFolder);
				}
			}

			return folders;
		}

		public ServerConnection Connection { get; private set; }

		public override int Id
		{
			get { return _id; }
		}

		public override Guid Guid
		{
			get { return _guid; }
		}

		public bool IsPrivate { get; private set; }

		public SearchQueryFolder ParentFolder { get; private set; }

		public ReadOnlyCollection<SearchQueryFolder> Folders
		{
			get { return _folders.AsReadOnly(); }
		}

		public ReadOnlyCollection<SearchQuery> Queries
		{
			get
			{
				if (_queries == null)
				{
					List<Data.Search.Filter> filters = Connection.Server.GetSearchQueries(_id);
					// Sorted by name on load. Later additions are kept in order by AddQuery
					// through SearchQuery.CompareTo.
					_queries = filters.OrderBy(q => q.Name).Select(q => new SearchQuery(this, q)).ToList();
				}

				return _queries.AsReadOnly();
			}
		}

		internal void AddQuery(SearchQuery query)
		{
			// When the list was never loaded there is nothing to update. The next read of Queries
			// fetches it from the server with the new query included.
			if (_queries == null)
				return;

			_queries.Add(query);
			_queries.Sort();
		}

		internal void RemoveQuery(SearchQuery query)
		{
			if (_queries == null)
				return;

			_queries.Remove(query);
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value)
					return;

				_name = value;
				IsModified = true;
			}
		}

		public bool IsAdded
		{
			get { return _id == 0; }
		}

		public bool IsModified { get; private set; }

		public override string ToString()
		{
			return _name;
		}

		public bool Save()
		{
			if (!(IsAdded || IsModified))
				return false;

			var dataFilterFolder = new DataFilterFolder();
			dataFilterFolder.Key = new DataGuidKey(_id, _guid);
			dataFilterFolder.Name = _name ?? string.Empty;
			if (ParentFolder != null)
				dataFilterFolder.ParentId = ParentFolder.Id;
			if (IsPrivate)
				dataFilterFolder.UserId = Connection.ClientView.UserId;

			var newFilterFolderKey = Connection.Server.SaveFilterFolder(dataFilterFolder);
			if (newFilterFolderKey == null || newFilterFolderKey.Id <= 0)
				throw new InvalidOperationException();

			if (IsAdded)
			{
				_id = newFilterFolderKey.Id;
				// Only a newly stored folder is attached to its parent's list. Saving a rename
				// leaves that list as it is.
				if (ParentFolder != null)
				{
					ParentFolder._folders.Add(this);
					ParentFolder._folders.Sort();
				}
			}

			IsModified = false;
			return true;
		}

		public bool Delete()
		{
			if (IsAdded)
				return false;

			// Each child's Delete removes it from this list when it succeeds; if one fails this
			// folder is not deleted.
			while (_folders.Count > 0)
			{
				if (!_folders[0].Delete())
					return false;
			}

			if (Connection.Server.DeleteFilterFolder(_id))
			{
				ParentFolder?._folders.Remove(this);
				// An empty list rather than null stops Queries from asking the server for the
				// deleted id.
				_queries = new List<SearchQuery>();
				// With the id back at zero, IsAdded is true again.
				_id = 0;
				return true;
			}

			return false;
		}
	}
}
