/*
 * Loads the objects of a DesktopObject's reference from the server page by page and hands each
 * page to the abstract Process. Subclasses supply the data type T, how a page is fetched, how many
 * items it holds (GetCount), and how loaded objects are stored and found. _offset and State carry
 * progress between calls. Each call resumes at _offset and stops once a page comes back short;
 * after that, later calls return at once until Clear resets both. Search terms, when given, go
 * with every request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.RPC.Exceptions;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal abstract class ReferenceObjectCollectionLoader<T>
{
	/// <summary>
	/// Offset of the next page to request; it grows by each requested page size and is reset by
	/// Clear.
	/// </summary>
	protected int _offset;

	private readonly object _syncRoot = new object();
	private readonly TermGroup? _searchTerms;

	protected ReferenceObjectCollectionLoader(DesktopObject @object, TermGroup? searchTerms)
	{
		Object = @object;
		_searchTerms = searchTerms;
	}

	public DesktopObject Object { get; }

	public ReferenceObject? ReferenceObject => Object as ReferenceObject;

	public LoadState State { get; set; }

	public virtual TermGroup? SearchTerms => _searchTerms;

	public bool IsSearching => _searchTerms != null;

	public abstract int CountLoaded { get; }

	public virtual void Clear()
	{
		State = LoadState.NotLoaded;
		_offset = 0;
	}

	protected virtual void Clear(ReferenceObject ro)
	{
		ro.ResetLinks();
	}

	public abstract ReferenceObject GetObject(int index);

	public abstract int GetCount(T data);

	protected abstract T LoadData(DataLoadSettings settings);
	protected abstract ValueTask<T> LoadDataAsync(DataLoadSettings settings, CancellationToken token);

	public abstract void Process(T data, LoadSettings? loadSettings);

	/// <summary>
	/// A negative count keeps loading until a short page arrives. A positive count requests that
	/// many items in pages of at most 1001.
	/// </summary>
	public void LoadNext(LoadSettings? loadSettings, int count, int offset = 0)
	{
		if (State == LoadState.Loaded)
			return;

		// Throws before any request when the reference group's activity status is not Normal.
		if (Object.Reference.ParameterGroup.ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
			throw new ReferenceIsNotActiveException(Object.Reference.ParameterGroup.ReferenceGroup.Name);

		lock (_syncRoot)
		{
			// Checked again inside the lock, since another caller may have finished loading while
			// this one waited.
			if (State == LoadState.Loaded)
				return;

			var settings = CreateLoadSettings(loadSettings);

			// 1001 is the largest page asked for.
			var maxBufferSize = 1001;
			var loadAll = count < 0;

			UpdateSettings(settings, count, maxBufferSize);

			// For count 2500, the pages are 1001 at offset 0, 1001 at offset 1001 and 498 at
			// offset 2002. Count then reaches 0 and State stays PartLoaded unless a page came back
			// short. A count of 0 skips the loop.
			while (count > 0 || loadAll)
			{
				try
				{
					var data = LoadData(settings);

					// _offset grows by the page size actually requested.
					_offset += settings.PageSize;

					if (settings.PageSize > 0 && !loadAll)
						count -= settings.PageSize;

					// A page shorter than requested is taken as the end of the data. Settings move
					// on to the next page only when more is wanted.
					if (GetCount(data) < settings.PageSize || settings.PageSize < 1)
					{
						State = LoadState.Loaded;
					}
					else if (count > 0 || loadAll)
					{
						UpdateSettings(settings, count, maxBufferSize);
					}

					Process(data, loadSettings);

					if (State == LoadState.Loaded)
						break;

					State = LoadState.PartLoaded;
				}
				catch (ServiceDetailException ex)
				{
					// The error goes to ServerConnectionErrors.OnError and the loop is not left
					// here. If LoadData threw, _offset and count are unchanged, so the same page
					// is requested again.
					ServerConnectionErrors.OnError(ex);
				}
				catch (ServiceCommunicationException e)
				{
					throw new CommunicationErrorException(e);
				}
				catch (TimeoutException e)
				{
					throw new CommunicationErrorException(e);
				}
			}

			Sort(loadSettings);
		}
	}

	/// <summary>
	/// Same paging as LoadNext, but with no lock and no second State check; the token is passed to
	/// each LoadDataAsync.
	/// </summary>
	public async ValueTask LoadNextAsync(LoadSettings? loadSettings, int count, int offset = 0, CancellationToken token = default)
	{
		if (State == LoadState.Loaded)
		{
			return;
		}

		if (Object.Reference.ParameterGroup.ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
		{
			throw new ReferenceIsNotActiveException(Object.Reference.ParameterGroup.ReferenceGroup.Name);
		}

		var settings = CreateLoadSettings(loadSettings);

		var maxBufferSize = 1001;
		var loadAll = count < 0;

		UpdateSettings(settings, count, maxBufferSize);

		while (count > 0 || loadAll)
		{
			try
			{
				var data = await LoadDataAsync(settings, token).ConfigureAwait(false);
				_offset += settings.PageSize;

				if (settings.PageSize > 0 && !loadAll)
					count -= settings.PageSize;

				if (GetCount(data) < settings.PageSize || settings.PageSize < 1)
				{
					State = LoadState.Loaded;
				}
				else if (count > 0 || loadAll)
				{
					UpdateSettings(settings, count, maxBufferSize);
				}

				Process(data, loadSettings);

				if (State == LoadState.Loaded)
					break;

				State = LoadState.PartLoaded;
			}
			catch (ServiceDetailException ex)
			{
				ServerConnectionErrors.OnError(ex);
			}
			catch (ServiceCommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		Sort(loadSettings);
	}

	private void UpdateSettings(DataLoadSettings settings, int count, int maxBufferSize)
	{
		// Page size is count when it is positive and below the cap, otherwise the cap: count 300
		// gives 300, while 1001, 5000 or -1 give 1001.
		if (count > 0 && (maxBufferSize < 1 || count < maxBufferSize))
		{
			settings.PageSize = count;
		}
		else
		{
			settings.PageSize = maxBufferSize;
		}
		settings.Offset = _offset;
	}

	protected virtual DataLoadSettings CreateLoadSettings(LoadSettings? loadSettings)
	{
		var settings = loadSettings.ToServerSettings(false);

		settings.SkipBinaryData = true;
		settings.SearchTerms = SearchTerms;

		if (Object.Reference.ParameterGroup.SupportsPrivateFolders)
		{
			// With private folders, the owner list starts with 0 and gets one more id for a
			// ReferenceObject. That id is the current user's when the object is root or has owner
			// id 0; otherwise it is the object's own private folder owner id.
			settings.Owners = new List<int>(2) { 0 };

			if (ReferenceObject != null)
			{
				if (ReferenceObject.IsRoot || ReferenceObject._baseObject.ObjectInfo.PrivateFolderOwnerId == 0)
				{
					settings.Owners!.Add(ReferenceObject.Reference.Connection.ClientView.UserId);
				}
				else
				{
					settings.Owners!.Add(ReferenceObject._baseObject.ObjectInfo.PrivateFolderOwnerId);
				}
			}
		}

		return settings;
	}

	protected virtual ReferenceObject Convert(ReferenceDataObject dataObject, Reference reference, ReferenceObject? defaultParent, LoadSettings? loadSettings)
	{
		return ObjectConverter.CreateObject(dataObject, defaultParent ?? reference.Root!, loadSettings);
	}

	public virtual void Sort(LoadSettings? loadSettings)
	{
	}

	/// <summary>
	/// A null list is created with capacity count. Otherwise Capacity grows to Count + count if it
	/// is smaller and never shrinks: Count 10, Capacity 12 and count 5 give Capacity 15.
	/// </summary>
	public static void EnlargeCollection<TObject>(ref List<TObject> collection, int count)
	{
		if (collection == null)
		{
			collection = new List<TObject>(count);
		}
		else if (collection.Capacity < (collection.Count + count))
		{
			collection.Capacity = collection.Count + count;
		}
	}

	public abstract int IndexOf(ReferenceObject item);
	public abstract void AddObject(ReferenceObject @object);
	public abstract bool RemoveObject(ReferenceObject @object);
	public abstract void Replace(ReferenceObject oldObject, ReferenceObject newObject);
	public abstract bool Contains(ReferenceObject item);
	public abstract void CopyTo(Array array, int arrayIndex);
	public abstract List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings);

	public abstract List<ReferenceObject> GetObjects(bool notNull = false);
	public abstract void SetObjects(List<ReferenceObject> objects);
}
