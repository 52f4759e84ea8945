/*
 * Brings parameter-group indices in line with a newly activated reference when the feature flag is
 * on. Of the event's groups that support indexing, those with indexing parameters get their index
 * created or updated first. The rest have any existing index deleted. Deletion stops contacting
 * the index service after the first connection failure but still logs a warning for each remaining
 * group.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using SelroLia.DOCs.FullTextSearch.Extensions;
using NLog;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ReferenceActivatedEventHandler
    {
        private readonly IParameterGroupIndexService _indexService;
        private readonly ILogger _logger;
        private readonly bool _fullTextSearchingEnabled;

        public ReferenceActivatedEventHandler(IParameterGroupIndexService indexService, ILogger logger, bool fullTextSearchingEnabled)
        {
            _indexService = indexService;
            _logger = logger;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(ReferenceActivatedEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
            {
                return;
            }

            var parameterGroups = @event.ParameterGroups.Where(t => t.SupportsIndexing()).ToArray();
            var parameterGroupsWithIndexedParams = parameterGroups.Where(t => t.HasIndexingParameters()).ToArray();
            CreateOrUpdateIndices(parameterGroupsWithIndexedParams);

            // Except yields each remaining group once, so duplicates in the event are processed
            // once; it is lazy and evaluated inside TryDeleteIndices. An exception from
            // CreateOrUpdateIndices propagates, so no deletions run.
            var parameterGroupsWithoutIndexedParams = parameterGroups.Except(parameterGroupsWithIndexedParams);
            TryDeleteIndices(parameterGroupsWithoutIndexedParams);
        }

        private void TryDeleteIndices(IEnumerable<ParameterGroup> parameterGroups)
        {
            // Latches to true on the first ConnectionFailedException. For groups A, B, C where B
            // fails: A is deleted, B logs the error and a warning, and C is not touched and logs
            // only a warning.
            var connectionFailed = false;
            foreach (var parameterGroup in parameterGroups)
            {
                try
                {
                    if (!connectionFailed)
                    {
                        DeleteIndex(parameterGroup);
                    }
                }
                catch (ConnectionFailedException e)
                {
                    connectionFailed = true;
                    _logger.Error(e);
                }

                if (connectionFailed)
                {
                    // Logged for the failing group and for every later one, while the error itself
                    // is logged once in the catch.
                    _logger.Warn(string.Format(ServerResources.Strings.Texts.FailedToCheckExistenceOfIndexMessage, parameterGroup.Caption));
                }
            }
        }

        private void DeleteIndex(ParameterGroup parameterGroup)
        {
            if (_indexService.Exists(parameterGroup))
            {
                _indexService.Delete(parameterGroup);
            }
        }

        private void CreateOrUpdateIndices(ParameterGroup[] parameterGroups)
        {
            foreach (var parameterGroup in parameterGroups)
            {
                CreateOrUpdateIndex(parameterGroup);
            }
        }

        private void CreateOrUpdateIndex(ParameterGroup parameterGroup)
        {
            // Exceptions here, including connection failures, are not caught and end the whole
            // Handle call.
            if (!_indexService.Exists(parameterGroup))
            {
                _indexService.Create(parameterGroup);
            }
            else
            {
                _indexService.Update(parameterGroup);
            }
        }
    }
}
