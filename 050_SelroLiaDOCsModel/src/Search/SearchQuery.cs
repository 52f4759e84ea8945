/*
 * Holds one search query as an editable object that mirrors a server filter record. It is built
 * either empty inside a folder or from a loaded record. Edits to the name, filter and output set
 * IsModified. Save writes the query back and Delete removes it, both through the owning folder's
 * connection, and both keep that folder's cached query list in step.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Search.Path;

using DataFilter = SelroLia.DOCs.Data.Search.Filter;
using DataFilterFolder = SelroLia.DOCs.Data.Search.FilterFolder;
using DataGuidKey = SelroLia.DOCs.Data.GuidKey;

namespace SelroLia.DOCs.Model.Search
{
	public class SearchQuery : GuidDomainObject, IComparable<SearchQuery>
	{
		/// <summary>
		/// Zero means the query is not stored yet. IsAdded reads this value, and Save and Delete
		/// change it.
		/// </summary>
		private int _id;
		private Guid _guid;
		private string _name;
		private FilterField _filter;
		/// <summary>
		/// Output is held as XML. _output is a deserialized cache of it, filled on the first
		/// GetOutput call and replaced by SetOutput.
		/// </summary>
		private string _outputXml;
		private ReferencePathCollection _output;
		/// <summary>
		/// Sorting XML is read from the record and written back unchanged. Nothing here edits it.
		/// </summary>
		private string _sortingXml;

		public SearchQuery(SearchQueryFolder folder)
		{
			if (folder == null)
				throw new ArgumentNullException(nameof(folder));

			Folder = folder;
			_guid = Guid.NewGuid();
			_filter = new FilterField(folder.Connection, (string)null);
			IsPrivate = folder.IsPrivate;
		}

		internal SearchQuery(SearchQueryFolder folder, DataFilter filter)
		{
			Folder = folder;
			_id = filter.Key.Id;
			_guid = filter.Key.Guid;
			_name = filter.Name;
			// Any positive user id on the record marks the query as private.
			IsPrivate = filter.UserId > 0;
			_filter = new FilterField(folder.Connection, filter.FilterData);
			_outputXml = filter.Output;
			_sortingXml = filter.Sorting;
		}

		public override int Id
		{
			get { return _id; }
		}

		public override Guid Guid
		{
			get { return _guid; }
		}

		public SearchQueryFolder Folder { get; private set; }

		public string Name
		{
			get { return _name; }
			set
			{
				if (Name == value)
					return;

				_name = value;
				IsModified = true;
			}
		}

		public bool IsPrivate { get; private set; }

		public Filter GetFilter()
		{
			return _filter.GetFilterCopy();
		}

		public void SetFilter(Filter filter)
		{
			if (_filter.SetFilter(filter, ObjectSerializationMode.Name))
				IsModified = true;
		}

		public ReferencePathCollection GetOutput()
		{
			if (_output == null && !string.IsNullOrEmpty(_outputXml))
				_output = _outputXml.Deserialize<ReferencePathCollection>(Folder.Connection, true);

			return _output;
		}

		public void SetOutput(ReferencePathCollection output)
		{
			// A null output maps to the empty string, so null passes quietly only when the stored
			// XML is already empty. In every other case it reaches the throw below.
			var outputXml = output != null ? XmlSerializerManager.Serialize(output, Folder.Connection, true, true) : string.Empty;
			if (_outputXml != outputXml)
			{
				if (output == null)
					throw new ArgumentNullException(nameof(output));

				_outputXml = outputXml;
				_output = output.Clone();
				IsModified = true;
			}
		}

		public bool IsAdded
		{
			get { return _id == 0; }
		}

		public bool IsModified { get; private set; }

		public bool Save()
		{
			if (!(IsAdded || IsModified))
				return false;

			var newFilter = new DataFilter();
			newFilter.Key = new DataGuidKey(_id, _guid);
			newFilter.Name = _name ?? string.Empty;
			newFilter.FilterData = _filter.FilterXml;
			newFilter.Output = _outputXml;
			newFilter.Sorting = _sortingXml;
			if (IsPrivate)
				newFilter.UserId = Folder.Connection.ClientView.UserId;

			var newFilterKey = Folder.Connection.Server.SaveFilter(newFilter);
			// A missing key or a non-positive id means the server did not store the record.
			if (newFilterKey == null || newFilterKey.Id <= 0)
				throw new InvalidOperationException();

			// IsAdded still reads the old zero id here, so the id is assigned and the query
			// registered with its folder only on the first save.
			if (IsAdded)
			{
				_id = newFilterKey.Id;
				Folder.AddQuery(this);
			}

			IsModified = false;
			return true;
		}

		public bool Delete()
		{
			if (IsAdded)
				return false;

			if (Folder.Connection.Server.DeleteFilter(_id))
			{
				Folder.RemoveQuery(this);
				// Resetting the id makes IsAdded true again, so a later Save would store the query
				// anew under the same Guid.
				_id = 0;
				return true;
			}

			return false;
		}

		public int CompareTo(SearchQuery other)
		{
			// A null name sorts before any other name. The folder's Sort of its query list uses
			// this ordering.
			return string.Compare(_name, other?._name);
		}
	}
}
