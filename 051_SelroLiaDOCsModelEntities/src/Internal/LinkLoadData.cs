/*
 * Holds one pending unit of link loading: an entity set, the link settings for it, the shared
 * cache, optional master ids and a path of ids. Load and LoadAsync pass all of these, along with
 * nextLoadList, to LinksLoader and then clear the entity set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal sealed class LinkLoadData
    {
        private readonly EntitySet _entitySet;
        private readonly IReadOnlyCollection<EntityLinkLoadSettings> _linkSettingsList;
        private readonly EntitySetCache _cache;
        private readonly IReadOnlyCollection<int> _masterIds;
        private List<int> _path;

        public LinkLoadData(EntitySet entitySet, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, EntitySetCache cache,
            IReadOnlyCollection<int> masterIds = null, List<int> path = null)
        {
            _entitySet = entitySet;
            _linkSettingsList = linkSettingsList;
            _cache = cache;
            _masterIds = masterIds;
            _path = path;
        }
        
        public void Load(List<LinkLoadData> nextLoadList)
        {
            if (_linkSettingsList != null)
                LinksLoader.Load(_entitySet, _linkSettingsList, _cache, _masterIds, _path, nextLoadList);

            // Clearing happens whether or not link settings were given, so the set is empty after
            // every Load call.
            _entitySet.Clear();
        }

        public async ValueTask LoadAsync(List<LinkLoadData> nextLoadList)
        {
            if (_linkSettingsList != null)
                await LinksLoader.LoadAsync(_entitySet, _linkSettingsList, _cache, _masterIds, _path, nextLoadList).ConfigureAwait(false);

            _entitySet.Clear();
        }

        /// <summary>
        /// With path null or empty, linkId 7 and masterGroupId 3, _path becomes [7, 3]. With path
        /// [7, 4, 9], 3 is inserted at index 1 of _path. With path [7, 3] or a single element,
        /// nothing changes.
        /// </summary>
        public void ChangePathOnTableOneToMany(int masterGroupId, int linkId, List<int> path)
        {
            // ReSharper disable once InvertIf
            if (path.IsNullOrEmpty())
                _path = new List<int>(2) { linkId, masterGroupId };
            else if (path.Count > 1 && path[1] != masterGroupId)
                _path.Insert(1, masterGroupId);
        }

        public override string ToString()
        {
	        return _entitySet.LoadSettings.ToString();
        }
    }
}
