/*
 * Keeps, for one server connection, a cache of stages, schemes, signature types, access groups and
 * client views, each in its own id-keyed dictionary behind its own ReaderWriterLockSlim. For the
 * first four kinds, a collection property or async getter returns a copied list once a loaded-all
 * flag is set. Otherwise it fetches the full set through the connection, stores it and sets the
 * flag. Lookups by id, Guid or name read only what is already cached and return null on a miss,
 * while client views are fetched from the server one by one when missing. A separately locked set
 * of integer keys lets callers mark a system event as running so a second insert of the same key
 * is refused until it is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	internal sealed class ServerConnectionData : IDisposable
	{
		/// <summary>
		/// Each loaded-all flag is written only under its kind's write lock, and the matching GetX
		/// method returns null while it is false, which makes the properties and async getters
		/// fetch the full set again.
		/// </summary>
		private bool _isAllStagesLoaded;
		private bool _isAllSchemesLoaded;
		private bool _isAllSignatureTypesLoaded;
		private bool _isAllAccessGroupsLoaded;
		private bool _isAllClientViewsLoaded;

		/// <summary>
		/// Holds keys of system events marked as running; a plain lock fits because both operations
		/// change or check-then-change the set.
		/// </summary>
		private readonly HashSet<int> _runningSystemEventsKeys = new HashSet<int>();
		private readonly object _runningSystemEventsKeysSync = new object();

		private readonly Dictionary<int, Stage> _stages = new Dictionary<int, Stage>();
		private readonly ReaderWriterLockSlim _stagesLock = new ReaderWriterLockSlim();

		private readonly Dictionary<int, Scheme> _schemes = new Dictionary<int, Scheme>();
		private readonly ReaderWriterLockSlim _schemesLock = new ReaderWriterLockSlim();

		private readonly Dictionary<int, SignatureType> _signatureTypes = new Dictionary<int, SignatureType>();
		private readonly ReaderWriterLockSlim _signatureTypesLock = new ReaderWriterLockSlim();

		private readonly Dictionary<int, AccessGroup> _accessGroups = new Dictionary<int, AccessGroup>();
		private readonly ReaderWriterLockSlim _accessGroupsLock = new ReaderWriterLockSlim();

		private readonly Dictionary<int, ClientView> _clientViews = new Dictionary<int, ClientView>();
		private readonly ReaderWriterLockSlim _clientViewsLock = new ReaderWriterLockSlim();

		internal ServerConnectionData(ServerConnection connection)
		{
			Connection = connection;
			EmptyParameterGroupCollection = new ParameterGroupCollection(connection, new DomainObjectCollection<ParameterGroup>.CreationHelper());
		}

		public ServerConnection Connection { get; }
		public ParameterGroupCollection EmptyParameterGroupCollection { get; }

		/// <summary>
		/// Disposes the five reader-writer locks; the cache methods that take them should not be
		/// called afterwards.
		/// </summary>
		public void Dispose()
		{
			_accessGroupsLock.Dispose();
			_clientViewsLock.Dispose();
			_signatureTypesLock.Dispose();
			_stagesLock.Dispose();
			_schemesLock.Dispose();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The Contains check and the Add run under one lock, so of two threads inserting the same
		/// key at once exactly one gets true. A caller that got true should later call
		/// RemoveRunningSystemEventKey, or every later insert of that key returns false.
		/// </summary>
		internal bool TryInsertRunningSystemEventKey(int eventHashKey)
		{
			lock (_runningSystemEventsKeysSync)
			{
				if (_runningSystemEventsKeys.Contains(eventHashKey))
					return false;

				_runningSystemEventsKeys.Add(eventHashKey);
				return true;
			}
		}

		internal void RemoveRunningSystemEventKey(int eventHashKey)
		{
			lock (_runningSystemEventsKeysSync)
			{
				_runningSystemEventsKeys.Remove(eventHashKey);
			}
		}

		#region Stages

		/// <summary>
		/// If two threads both see null here, both fetch and both store; the second store
		/// overwrites the same ids and sets the same flag. The list returned on a fetch is the
		/// server list itself, not a cached copy.
		/// </summary>
		public List<Stage> Stages
		{
			get
			{
				List<Stage> result = GetStages();
				if (result is null)
				{
					result = Stage.GetStages(Connection);
					AddStages(result);
				}
				return result;
			}
		}

		public async ValueTask<List<Stage>> GetStagesAsync(CancellationToken token)
		{
			List<Stage> result = GetStages();
			if (result is null)
			{
				// The lock is taken only inside AddStages after the await completes, never across
				// the await, which matters because ReaderWriterLockSlim must be released on the
				// thread that entered it.
				result = await Stage.GetStagesAsync(Connection, token).ConfigureAwait(false);
				AddStages(result);
			}
			return result;
		}

		public void AddStage(Stage stage)
		{
			using (new WriteLockSlimHelper(_stagesLock))
				_stages[stage.Id] = stage;
		}

		/// <summary>
		/// A nonzero groupId marks a partial load: the stages are cached but the flag stays as it
		/// was. For example, AddStages(list, 5) on an empty cache stores the entries, yet GetStages
		/// still returns null and Stages will fetch everything.
		/// </summary>
		public void AddStages(IEnumerable<Stage> stages, int groupId = 0)
		{
			using (new WriteLockSlimHelper(_stagesLock))
			{
				foreach (Stage stage in stages)
					_stages[stage.Id] = stage;

				if (groupId == 0)
					_isAllStagesLoaded = true;
			}
		}

		public void RemoveStage(Stage stage)
		{
			using (new WriteLockSlimHelper(_stagesLock))
				_stages.Remove(stage.Id);
		}

		/// <summary>
		/// An id of 0 clears every stage, any other id drops just that entry. With remove true the
		/// cached set is still treated as complete, so no refetch follows; with the default false
		/// the flag is reset and the next Stages call reloads from the server.
		/// </summary>
		public void ClearCachedStage(int id, bool remove = false)
		{
			using (new WriteLockSlimHelper(_stagesLock))
			{
				if (id == 0)
				{
					_stages.Clear();
				}
				else
				{
					_stages.Remove(id);
				}
				if (!remove)
					_isAllStagesLoaded = false;
			}
		}

		public Stage GetStage(int id)
		{
			using (new ReadLockSlimHelper(_stagesLock))
				return _stages.TryGetValue(id, out Stage item) ? item : null;
		}

		/// <summary>
		/// Scans all cached values linearly and returns the first match, or null if the stage was
		/// never cached.
		/// </summary>
		public Stage GetStage(Guid guid)
		{
			using (new ReadLockSlimHelper(_stagesLock))
				return _stages.Values.FirstOrDefault(s => s.Guid == guid);
		}

		public Stage GetStage(string name)
		{
			// A name that parses as a Guid is looked up by Guid only, so a stage whose name is
			// itself a Guid string cannot be found by name here.
			if (Guid.TryParse(name, out Guid guid))
				return GetStage(guid);

			using (new ReadLockSlimHelper(_stagesLock))
				return _stages.Values.FirstOrDefault(s => string.Compare(s.Name, name, true) == 0);
		}

		public List<Stage> GetStages()
		{
			using (new ReadLockSlimHelper(_stagesLock))
				return !_isAllStagesLoaded ? null : _stages.Values.ToList();
		}

		#endregion

		#region Schemes

		/// <summary>
		/// Same load-or-fetch pattern as Stages, with the same possible duplicate fetch under
		/// contention.
		/// </summary>
		public List<Scheme> Schemes
		{
			get
			{
				List<Scheme> result = GetSchemes();
				if (result is null)
				{
					result = Scheme.GetSchemes(Connection);
					AddSchemes(result);
				}
				return result;
			}
		}

		public async ValueTask<List<Scheme>> GetSchemesAsync(CancellationToken token)
		{
			List<Scheme> result = GetSchemes();
			if (result is null)
			{
				result = await Scheme.GetSchemesAsync(Connection, token).ConfigureAwait(false);
				AddSchemes(result);
			}
			return result;
		}

		public void AddScheme(Scheme scheme)
		{
			using (new WriteLockSlimHelper(_schemesLock))
				_schemes[scheme.Id] = scheme;
		}

		/// <summary>
		/// As with stages, only groupId 0 marks the scheme set as complete.
		/// </summary>
		public void AddSchemes(IEnumerable<Scheme> schemes, int groupId = 0)
		{
			using (new WriteLockSlimHelper(_schemesLock))
			{
				foreach (Scheme scheme in schemes)
					_schemes[scheme.Id] = scheme;

				if (groupId == 0)
					_isAllSchemesLoaded = true;
			}
		}

		public void RemoveScheme(Scheme scheme)
		{
			using (new WriteLockSlimHelper(_schemesLock))
				_schemes.Remove(scheme.Id);
		}

		/// <summary>
		/// Id 0 clears all schemes; remove false also forces a full reload on next access.
		/// </summary>
		public void ClearCachedScheme(int id, bool remove = false)
		{
			using (new WriteLockSlimHelper(_schemesLock))
			{
				if (id == 0)
				{
					_schemes.Clear();
				}
				else
				{
					_schemes.Remove(id);
				}
				if (!remove)
					_isAllSchemesLoaded = false;
			}
		}

		public Scheme GetScheme(int id)
		{
			using (new ReadLockSlimHelper(_schemesLock))
				return _schemes.TryGetValue(id, out Scheme item) ? item : null;
		}

		public Scheme GetScheme(Guid guid)
		{
			using (new ReadLockSlimHelper(_schemesLock))
				return _schemes.Values.FirstOrDefault(s => s.Guid == guid);
		}

		public Scheme GetScheme(string name)
		{
			if (Guid.TryParse(name, out Guid guid))
				return GetScheme(guid);

			using (new ReadLockSlimHelper(_schemesLock))
				return _schemes.Values.FirstOrDefault(s => string.Compare(s.Name, name, true) == 0);
		}

		public List<Scheme> GetSchemes()
		{
			using (new ReadLockSlimHelper(_schemesLock))
				return !_isAllSchemesLoaded ? null : _schemes.Values.ToList();
		}

		#endregion

		#region Signature types

		public List<SignatureType> SignatureTypes
		{
			get
			{
				List<SignatureType> result = GetSignatureTypes();
				if (result is null)
				{
					// The full set is obtained by enumerating a SignatureTypes collection built on
					// the connection.
					result = new SignatureTypes(Connection).ToList();
					AddSignatureTypes(result);
				}
				return result;
			}
		}

		public async ValueTask<List<SignatureType>> GetSignatureTypesAsync(CancellationToken token)
		{
			List<SignatureType> result = GetSignatureTypes();
			if (result is null)
			{
				result = await new SignatureTypes(Connection).GetSignatureTypesAsync(token).ConfigureAwait(false);
				AddSignatureTypes(result);
			}
			return result;
		}

		/// <summary>
		/// Null or empty ids give an empty list without touching the server. Otherwise the full set
		/// is loaded first if the flag is false; the flag is read outside the lock, so a race can
		/// only cause an extra fetch. Ids not found are skipped, so ids {1, 4} with only 1 cached
		/// return one item; order follows ids and repeated ids repeat items.
		/// </summary>
		internal List<SignatureType> Find(ICollection<int> ids)
		{
			if (ids.IsNullOrEmpty())
				return new List<SignatureType>();

			if (!_isAllSignatureTypesLoaded)
			{
				SignatureType[] signatureTypes = new SignatureTypes(Connection).ToArray();
				AddSignatureTypes(signatureTypes);
			}

			List<SignatureType> result = new List<SignatureType>(ids.Count);
			using (new ReadLockSlimHelper(_signatureTypesLock))
			{
				foreach (int id in ids)
				{
					if (_signatureTypes.TryGetValue(id, out SignatureType signatureType))
						result.Add(signatureType);
				}
			}
			return result;
		}

		/// <summary>
		/// Async twin of Find with the same empty, missing-id and ordering rules; no lock is held
		/// across the await.
		/// </summary>
		internal async ValueTask<List<SignatureType>> FindSignatureTypesAsync(ICollection<int> ids, CancellationToken token = default)
		{
			if (ids.IsNullOrEmpty())
				return new List<SignatureType>();

			if (!_isAllSignatureTypesLoaded)
			{
				List<SignatureType> signatureTypes = await new SignatureTypes(Connection).
					GetSignatureTypesAsync(token).ConfigureAwait(false);
				AddSignatureTypes(signatureTypes);
			}

			List<SignatureType> result = new List<SignatureType>(ids.Count);
			using (new ReadLockSlimHelper(_signatureTypesLock))
			{
				foreach (int id in ids)
				{
					if (_signatureTypes.TryGetValue(id, out SignatureType signatureType))
						result.Add(signatureType);
				}
			}
			return result;
		}

		public void AddSignatureType(SignatureType signatureType)
		{
			using (new WriteLockSlimHelper(_signatureTypesLock))
				_signatureTypes[signatureType.Id] = signatureType;
		}

		/// <summary>
		/// Unlike the stage and scheme versions, this uses a bool that defaults to true, so a call
		/// without it marks the set complete.
		/// </summary>
		public void AddSignatureTypes(IEnumerable<SignatureType> signatureTypes, bool isAll = true)
		{
			using (new WriteLockSlimHelper(_signatureTypesLock))
			{
				foreach (SignatureType signatureType in signatureTypes)
					_signatureTypes[signatureType.Id] = signatureType;

				if (isAll)
					_isAllSignatureTypesLoaded = true;
			}
		}

		public void RemoveSignatureType(SignatureType signatureType)
		{
			using (new WriteLockSlimHelper(_signatureTypesLock))
				_signatureTypes.Remove(signatureType.Id);
		}

		/// <summary>
		/// Same clearing rules as for stages: id 0 clears all, and remove false resets the flag so
		/// the next access refetches.
		/// </summary>
		public void ClearCachedSignatureType(int id, bool remove = false)
		{
			using (new WriteLockSlimHelper(_signatureTypesLock))
			{
				if (id == 0)
				{
					_signatureTypes.Clear();
				}
				else
				{
					_signatureTypes.Remove(id);
				}

				if (!remove)
					_isAllSignatureTypesLoaded = false;
			}
		}

		public SignatureType GetSignatureType(int id)
		{
			using (new ReadLockSlimHelper(_signatureTypesLock))
				return _signatureTypes.TryGetValue(id, out SignatureType item) ? item : null;
		}

		public SignatureType GetSignatureType(Guid guid)
		{
			using (new ReadLockSlimHelper(_signatureTypesLock))
				return _signatureTypes.Values.FirstOrDefault(st => st.Guid == guid);
		}

		public SignatureType GetSignatureType(string name)
		{
			if (Guid.TryParse(name, out Guid guid))
				return GetSignatureType(guid);

			using (new ReadLockSlimHelper(_signatureTypesLock))
				return _signatureTypes.Values.FirstOrDefault(st => string.Compare(st.Name, name, true) == 0);
		}

		public List<SignatureType> GetSignatureTypes()
		{
			using (new ReadLockSlimHelper(_signatureTypesLock))
				return !_isAllSignatureTypesLoaded ? null : _signatureTypes.Values.ToList();
		}

		#endregion

		#region Access groups

		public List<AccessGroup> AccessGroups
		{
			get
			{
				List<AccessGroup> result = GetAccessGroups();
				if (result is null)
				{
					result = AccessGroup.GetGroups(Connection);
					AddAccessGroups(result);
				}
				return result;
			}
		}

		public async ValueTask<List<AccessGroup>> GetAccessGroupsAsync(CancellationToken token)
		{
			List<AccessGroup> result = GetAccessGroups();
			if (result is null)
			{
				result = await AccessGroup.GetGroupsAsync(Connection, token).ConfigureAwait(false);
				AddAccessGroups(result);
			}
			return result;
		}

		public void AddAccessGroup(AccessGroup accessGroup)
		{
			using (new WriteLockSlimHelper(_accessGroupsLock))
				_accessGroups[accessGroup.Id] = accessGroup;
		}

		/// <summary>
		/// isAll false stores the groups without claiming the cached set is complete.
		/// </summary>
		public void AddAccessGroups(IEnumerable<AccessGroup> accessGroups, bool isAll = true)
		{
			using (new WriteLockSlimHelper(_accessGroupsLock))
			{
				foreach (AccessGroup accessGroup in accessGroups)
					_accessGroups[accessGroup.Id] = accessGroup;

				if (isAll)
					_isAllAccessGroupsLoaded = true;
			}
		}

		public void RemoveAccessGroup(AccessGroup accessGroup)
		{
			using (new WriteLockSlimHelper(_accessGroupsLock))
				_accessGroups.Remove(accessGroup.Id);
		}

		/// <summary>
		/// Id 0 clears every group; remove false also resets the loaded-all flag.
		/// </summary>
		public void ClearCachedAccessGroup(int id, bool remove = false)
		{
			using (new WriteLockSlimHelper(_accessGroupsLock))
			{
				if (id == 0)
				{
					_accessGroups.Clear();
				}
				else
				{
					_accessGroups.Remove(id);
				}

				if (!remove)
					_isAllAccessGroupsLoaded = false;
			}
		}

		public AccessGroup GetAccessGroup(int id)
		{
			using (new ReadLockSlimHelper(_accessGroupsLock))
				return _accessGroups.TryGetValue(id, out AccessGroup item) ? item : null;
		}

		public AccessGroup GetAccessGroup(Guid guid)
		{
			using (new ReadLockSlimHelper(_accessGroupsLock))
				return _accessGroups.Values.FirstOrDefault(ag => ag.Guid == guid);
		}

		public AccessGroup GetAccessGroup(string name)
		{
			if (Guid.TryParse(name, out Guid guid))
				return GetAccessGroup(guid);

			using (new ReadLockSlimHelper(_accessGroupsLock))
				return _accessGroups.Values.FirstOrDefault(ag => string.Compare(ag.Name, name, true) == 0);
		}

		public List<AccessGroup> GetAccessGroups()
		{
			using (new ReadLockSlimHelper(_accessGroupsLock))
				return !_isAllAccessGroupsLoaded ? null : _accessGroups.Values.ToList();
		}

		#endregion

		#region Client views

		/// <summary>
		/// GetAllClientViews returns null until AddAllClientViews has run, so the first access
		/// loads every view from the server.
		/// </summary>
		public List<ClientView> ClientViews
		{
			get
			{
				List<ClientView> result = GetAllClientViews();
				if (result is null)
				{
					result = ClientView.GetAllClientViews(Connection);
					AddAllClientViews(result);
				}
				return result;
			}
		}

		private List<ClientView> GetAllClientViews()
		{
			using (new ReadLockSlimHelper(_clientViewsLock))
				return !_isAllClientViewsLoaded ? null : _clientViews.Values.ToList();
		}

		private void AddAllClientViews(IEnumerable<ClientView> clientViews)
		{
			using (new WriteLockSlimHelper(_clientViewsLock))
			{
				foreach (ClientView clientView in clientViews)
					_clientViews[clientView.Id] = clientView;

				_isAllClientViewsLoaded = true;
			}
		}

		/// <summary>
		/// There is no per-id clear for client views; this drops all of them and resets the flag.
		/// </summary>
		public void ClearClientViews()
		{
			using (new WriteLockSlimHelper(_clientViewsLock))
			{
				_clientViews.Clear();
				_isAllClientViewsLoaded = false;
			}
		}

		/// <summary>
		/// Unlike the other kinds, a miss fetches the view from the server outside any lock and
		/// then stores it under a write lock, so two threads missing the same id may both fetch.
		/// The entry is keyed by the returned view's Id, and the loaded-all flag is left untouched.
		/// </summary>
		public ClientView GetClientView(int id)
		{
			ClientView clientView;
			using (new ReadLockSlimHelper(_clientViewsLock))
			{
				if (_clientViews.TryGetValue(id, out clientView))
					return clientView;
			}

			clientView = ClientView.GetClientView(Connection, id, false);
			using (new WriteLockSlimHelper(_clientViewsLock))
				_clientViews[clientView.Id] = clientView;
			return clientView;
		}

		/// <summary>
		/// Cached views are collected under one read lock, then missing ones are fetched one at a
		/// time, each stored under its own write lock. The result is not in input order: cached
		/// hits come first, then loaded ones, so ids {3, 7, 9} with only 7 cached yield [7, 3, 9].
		/// </summary>
		public List<ClientView> GetClientViews(IReadOnlyCollection<int> ids)
		{
			List<ClientView> result = new List<ClientView>(ids.Count);
			List<int> loadingIds = new List<int>();
			using (new ReadLockSlimHelper(_clientViewsLock))
			{
				foreach (int id in ids)
				{
					if (_clientViews.TryGetValue(id, out ClientView clientView))
						result.Add(clientView);
					else
						loadingIds.Add(id);
				}
			}

			foreach (int loadingId in loadingIds)
			{
				ClientView clientView = ClientView.GetClientView(Connection, loadingId, false);
				result.Add(clientView);
				using (new WriteLockSlimHelper(_clientViewsLock))
					_clientViews[clientView.Id] = clientView;
			}

			return result;
		}

		/// <summary>
		/// Warms the cache for the given ids without returning them; views already cached are not
		/// fetched again.
		/// </summary>
		public void LoadClientViews(IReadOnlyCollection<int> ids)
		{
			List<int> loadingIds = GetLoadingClientViews(ids);
			if (loadingIds.Count == 0)
				return;

			foreach (int loadingId in loadingIds)
			{
				ClientView clientView = ClientView.GetClientView(Connection, loadingId, false);
				using (new WriteLockSlimHelper(_clientViewsLock))
					_clientViews[clientView.Id] = clientView;
			}
		}

		/// <summary>
		/// Fetches missing views sequentially, awaiting each before taking the write lock so no
		/// lock spans an await.
		/// </summary>
		public async ValueTask LoadClientViewsAsync(IReadOnlyCollection<int> ids, CancellationToken token)
		{
			List<int> loadingIds = GetLoadingClientViews(ids);
			if (loadingIds.Count == 0)
				return;

			foreach (int loadingId in loadingIds)
			{
				ClientView clientView = await ClientView.GetClientViewAsync(Connection, loadingId, false, token).
					ConfigureAwait(false);
				using (new WriteLockSlimHelper(_clientViewsLock))
					_clientViews[clientView.Id] = clientView;
			}
		}

		/// <summary>
		/// Returns the ids not yet cached at the moment of the read lock; another thread may load
		/// some of them before the caller fetches, which only causes a repeat fetch and overwrite.
		/// </summary>
		private List<int> GetLoadingClientViews(IReadOnlyCollection<int> ids)
		{
			List<int> loadingIds = new List<int>(ids.Count);
			using (new ReadLockSlimHelper(_clientViewsLock))
			{
				foreach (int id in ids)
				{
					if (!_clientViews.ContainsKey(id))
						loadingIds.Add(id);
				}
			}
			return loadingIds;
		}

		#endregion
	}
}
