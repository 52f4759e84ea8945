/*
 * Reads the slave entities reached from a set of master objects through a link path. The
 * constructor loads the link group named by the first path entry, derives two flags from it and
 * builds a queue of ids. ExecuteNextQuery advances that queue and clears _returnEmpty. Query
 * terms, link tables and any-reference lookups are delegated to LinkReaderQueries, which receives
 * this reader's state; some of it is passed by ref so those helpers can update _returnEmpty and
 * _resultSlaveIds. The ILinkReader members expose the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Tables;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities
{
	/// <summary>
	/// Сущность объектов - прямая связь
	/// </summary>
	public sealed class EntityLinkReader : EntityListReader, ILinkReader
	{
		private readonly IReadOnlyCollection<Int32> _masterIds;
		private readonly List<Int32> _linkPath;

		private readonly ParameterGroup _linkGroup;
		private readonly Boolean _ignoreDesktopTerms;
		private readonly Boolean _isAnyReferenceLink;
		private IReadOnlyCollection<Int32> _resultSlaveIds;

		private readonly ReaderQueue<Int32> _linksQueue;

		public EntityLinkReader(EntityLoadSettings settings, bool countOnlyMode,
		  IReadOnlyCollection<Int32> masterIds, List<int> linkPath,
		  ParameterGroupsGateway groupsGateway, SessionContext sessionContext) : base(settings, countOnlyMode, groupsGateway, sessionContext)
		{
			// A path with no entries has no link group to start from, so construction fails with
			// ArgumentException.
			if (linkPath.IsNullOrEmpty())
			{
				throw new ArgumentException(nameof(linkPath));
			}

			_masterIds = masterIds;
			_linkPath = linkPath;
			// The sign of the first path entry is dropped for the lookup, so -12 and 12 both load
			// group 12.
			_linkGroup = GroupsGateway.GetParameterGroup(Math.Abs(_linkPath[0]), false, false, true);

			// If the group is not found, both flags stay false.
			if (_linkGroup != null)
			{
				_ignoreDesktopTerms = _linkGroup.IsLink && _linkGroup.SupportsDesktop;
				_isAnyReferenceLink = _linkGroup.LinkType == LinkType.AnyReference;
			}

			_linksQueue = LinkReaderQueries.InitQueue(this, _isAnyReferenceLink, _resultSlaveIds, _masterIds);
		}

		internal override bool IgnoreDesktopTerms => _ignoreDesktopTerms;

		internal override Boolean ExecuteNextQuery()
		{
			// Each new query starts with the empty-result flag cleared; the link helpers can set
			// it again while adding terms.
			_returnEmpty = false;

			return _linksQueue.Dequeue();
		}

		public override void Reset()
		{
			base.Reset();

			// The queue is rebuilt from the slave ids known now, which GetLinks or
			// GetAnyLinksReferences may have set through ref.
			LinkReaderQueries.BuildQueue(_linksQueue, _resultSlaveIds, _masterIds);
		}

		protected override Int32 GetGroupId()
		{
			// For an any-reference link the group id comes from the queue's current entry, or 0
			// when it is empty; otherwise the base class decides.
			return _isAnyReferenceLink
				? _linksQueue.Current.FirstOrDefault()
				: base.GetGroupId();
		}

		protected override void OnAddingQueryTerms(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool isSearchQuery = false)
		{
			// When the main group has filter terms and this is not a search query, no link terms
			// are added here.
			if (HasFilterTerms(mainGroup) && !isSearchQuery)
			{
				return;
			}

			LinkReaderQueries.OnAddingQueryTerms(this, query, mainGroup, _ignoreDesktopTerms, ref _returnEmpty, _linkGroup, _linksQueue, _isAnyReferenceLink, _masterIds, _resultSlaveIds, _linkPath);
		}

		public DynamicDataTable GetLinks()
		{
			return LinkReaderQueries.GetLinks(this, _linkPath, ref _returnEmpty, _linksQueue, _masterIds, _isAnyReferenceLink, Settings.MasterGroupId, ref _resultSlaveIds);
		}

		public IReadOnlyCollection<int> GetAnyLinksReferences()
		{
			return LinkReaderQueries.GetAnyLinksReferences(this, _linkPath, ref _returnEmpty, _linksQueue, _masterIds, _isAnyReferenceLink, Settings.MasterGroupId, ref _resultSlaveIds);
		}

		public BaseReferenceDataReader CreateHierarchyLinkReader()
		{
			return new EntityLinkComplexHierarchyLinkReader(this);
		}

		#region ILinkReader

		bool ILinkReader.ExecuteNextQuery() => ExecuteNextQuery();
		bool ILinkReader.ReturnEmpty { get => _returnEmpty; set => _returnEmpty = value; }
		IReadOnlyCollection<int> ILinkReader.MasterIds => _masterIds;
		List<int> ILinkReader.LinkPath => _linkPath;
		ParameterGroup ILinkReader.LinkGroup => _linkGroup;
		bool ILinkReader.IsAnyReferenceLink => _isAnyReferenceLink;
		IReadOnlyCollection<int> ILinkReader.ResultSlaveIds => _resultSlaveIds;
		ReaderQueue<int> ILinkReader.LinksQueue => _linksQueue;

		#endregion
	}
}
