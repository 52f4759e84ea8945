/*
 * Reads rows of objects linked to a set of master objects along a path of link groups, running the
 * queued queries one at a time. The constructor looks up the first group of the path to decide
 * whether desktop terms are ignored and whether the link is an any-reference link, then builds the
 * queue. Reset rebuilds the queue from the same master ids. LinkReaderQueries does the query
 * building, link loading and reference lookup. It gets this reader's state and writes the
 * empty-result flag and the resulting slave ids back through ref arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public sealed class LinkReader : ListReader, ILinkReader
    {
        #region Поля

        private readonly IReadOnlyCollection<int> _masterIds;
        private readonly List<int> _linkPath;
        private readonly ParameterGroup _linkGroup;
        private readonly bool _ignoreDesktopTerms;
        private readonly bool _isAnyReferenceLink;

        /// <summary>
        /// Not readonly because GetLinks and GetAnyLinksReferences assign it by ref; the
        /// constructor passes its default value to InitQueue, since nothing assigns it before then.
        /// </summary>
        private IReadOnlyCollection<int> _resultSlaveIds;

        private readonly ReaderQueue<int> _linksQueue;

        #endregion

        #region Конструкторы

        public LinkReader(int groupId, List<int> linkPath, IReadOnlyCollection<int> masterIds, ObjectLoadSettings settings, SessionContext sessionContext) : 
            base(groupId, settings, sessionContext)
        {
            // The path needs at least one entry because its first entry selects the link group.
            if (linkPath == null || linkPath.Count == 0)
                throw new ArgumentException("linkPath");

            if (settings.Parameters == null)
                throw new ArgumentNullException("settings.Parameters", "Parameter list must be specified");

            if (settings.CheckRelations == null)
                throw new ArgumentNullException("settings.CheckRelations", "Check relations must be specified");

            _masterIds = masterIds;

            _linkPath = linkPath;

            // The sign of the first path entry is dropped for the lookup, so -15 and 15 both
            // resolve group 15.
            _linkGroup = GroupsGateway.GetParameterGroup(Math.Abs(_linkPath[0]), false, false, true);
            // If no group is found, both flags keep their default of false.
            if (_linkGroup != null)
            {
                _ignoreDesktopTerms = _linkGroup.IsLink && _linkGroup.SupportsDesktop;
                _isAnyReferenceLink = _linkGroup.LinkType == LinkType.AnyReference;
            }

            _linksQueue = LinkReaderQueries.InitQueue(this, _isAnyReferenceLink, _resultSlaveIds, _masterIds);
        }

        #endregion

        #region BaseReferenceDataReader overrides

        internal override bool IgnoreDesktopTerms { get { return _ignoreDesktopTerms; } }

        protected internal override bool SupportsRevisionSelection => true;

        internal override bool ExecuteNextQuery()
        {
            // Clears the empty-result flag, which OnAddingQueryTerms and GetLinks can set by ref,
            // before the next queued query runs.
            _returnEmpty = false;

            return _linksQueue.Dequeue();
        }

        internal sealed override bool CanApplyConfigurationSettings(ParameterGroup group)
        {
            return true;
        }

        #endregion

        #region ListReader overrides

        public override void Reset()
        {
            base.Reset();
            LinkReaderQueries.BuildQueue(_linksQueue, _resultSlaveIds, _masterIds);
        }

        protected override int GetGroupId()
        {
            // For any-reference links the group comes from the first id of the current queue item,
            // or 0 when that item is empty.
            return _isAnyReferenceLink ? _linksQueue.Current.FirstOrDefault() : base.GetGroupId();
        }

        protected override bool CanForcedAddMainGroupParameters()
        {
            return _isAnyReferenceLink;
        }

        protected override void OnAddingQueryTerms(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool isSearchQuery = false)
        {
            // When the main group already has filter terms, link terms are added only for search
            // queries.
            if (HasFilterTerms(mainGroup) && !isSearchQuery)
                return;

            LinkReaderQueries.OnAddingQueryTerms(
                this,
                query,
                mainGroup,
                _ignoreDesktopTerms,
                ref _returnEmpty,
                _linkGroup,
                _linksQueue,
                _isAnyReferenceLink,
                _masterIds,
                _resultSlaveIds,
                _linkPath
            );
        }

        #endregion

        #region ILinkReader Members

        public DynamicDataTable GetLinks()
        {
            // Passes the OmitDesktops setting through, so link loading can leave out desktop
            // objects.
            return LinkReaderQueries.GetLinks(this, _linkPath, ref _returnEmpty, _linksQueue, _masterIds, _isAnyReferenceLink, GroupIdCore, ref _resultSlaveIds,
                Settings.Flags.HasFlag(AdditionalFlags.OmitDesktops));
        }

        public IReadOnlyCollection<int> GetAnyLinksReferences()
        {
            return LinkReaderQueries.GetAnyLinksReferences(this, _linkPath, ref _returnEmpty, _linksQueue, _masterIds, _isAnyReferenceLink, GroupIdCore, ref _resultSlaveIds);
        }

        public BaseReferenceDataReader CreateHierarchyLinkReader()
        {
            // The hierarchy reader is built on this reader, so it shares this reader's state.
            return new LinkComplexHierarchyLinkReader(this);
        }

        #endregion

        #region ILinkReader

        /// <summary>
        /// Explicit interface members expose internal state to code that holds an ILinkReader,
        /// without adding public members to the class.
        /// </summary>
        bool ILinkReader.ExecuteNextQuery() => ExecuteNextQuery();

        /// <summary>
        /// The setter lets interface callers set or clear the empty-result flag directly.
        /// </summary>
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
