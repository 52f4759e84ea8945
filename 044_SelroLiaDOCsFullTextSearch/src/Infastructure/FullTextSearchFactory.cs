/*
 * Assembles the Elasticsearch-backed services and domain event handlers for full-text search from
 * configuration. Each factory method builds a new object graph on every call, and the only state
 * they share is the static bulk batch size. Object handlers and services read
 * FullTextSearchConnectionSettings, and most receive the FullTextSearchingEnabled flag, while file
 * indexing takes its settings from the file server configuration.
 * FullTextSearchTermConverterFactory keeps the server configuration and builds a search-term
 * converter for each database and client session, with cached search results.
 */
using System;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Caching;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects.Indices;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching;
using SelroLia.DOCs.FullTextSearch.Infastructure.Formats;
using SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem;
using SelroLia.DOCs.ServerConfig;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;

using IFileSystem = SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem.IFileSystem;
using FullTextSearchService = SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching.FullTextSearchService;

namespace SelroLia.DOCs.FullTextSearch.Infastructure
{
    public class FullTextSearchFactory
    {
        /// <summary>
        /// Batch size given to ObjectBulkIndexer in both CreateReferenceActivatedEventHandler and
        /// CreateReferenceGroupService, so changing it affects both.
        /// </summary>
        private static readonly int _bulkIndexBatchSize = 200;

        /// <summary>
        /// Wires a ParameterGroupIndexService from index, pipeline and bulk-indexing services that
        /// all use the same connection settings, then passes it to the handler together with the
        /// NLog logger and the enabled flag.
        /// </summary>
        public static ReferenceActivatedEventHandler CreateReferenceActivatedEventHandler(DatabaseGateway database, 
            ServerConfiguration serverConfiguration)
        {
            var connectionSettings = serverConfiguration.FullTextSearchConnectionSettings;

            var objectIndexService = new ObjectIndexService(connectionSettings);
            var objectPipelineService = new ObjectPipelineService(connectionSettings);
            // FullTextSearchOptions.HttpMaxContentLength is taken as megabytes and converted to
            // bytes by MegabyteCount, and the result is given to ObjectDocumentBulkService as its
            // maximum bulk size.
            var maxBulkSize = new MegabyteCount(FullTextSearchOptions.HttpMaxContentLength).ToBytes();
            var objectDocumentBulkService = new ObjectDocumentBulkService(connectionSettings, maxBulkSize);
            // Object data for bulk indexing is read from the database through this page reader
            // factory, which ObjectBulkIndexer receives together with the batch size.
            var objectDataPageReaderFactory = new ObjectDataPageReaderFactory(database);
            var objectBulkIndexer = new ObjectBulkIndexer(objectDocumentBulkService, objectDataPageReaderFactory,
                _bulkIndexBatchSize);

            return new ReferenceActivatedEventHandler(new ParameterGroupIndexService(objectIndexService, objectPipelineService, objectBulkIndexer), 
                NLog.Extensions.NLogHelper.Log, 
                serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// The created and updated handlers build both repositories on a ReferenceGateway, unlike
        /// the check-in and check-out handlers, which work from a DatabaseGateway plus a client
        /// session.
        /// </summary>
        public static ObjectCreatedEventHandler CreateObjectCreatedEventHandler(ReferenceGateway referenceGateway,
            ServerConfiguration serverConfiguration)
        {
            var objectDocumentService = new ObjectDocumentService(serverConfiguration.FullTextSearchConnectionSettings);
            var parameterGroupRepository =
                new ParameterGroupRepository(new ParameterGroupsGateway(referenceGateway));
            var objectRepository = new ObjectRepository(referenceGateway);

            return new ObjectCreatedEventHandler(objectDocumentService, parameterGroupRepository, objectRepository,
                serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Same graph as the created handler; only the handler type differs.
        /// </summary>
        public static ObjectUpdatedEventHandler CreateObjectUpdatedEventHandler(ReferenceGateway referenceGateway,
            ServerConfiguration serverConfiguration)
        {
            var objectDocumentService = new ObjectDocumentService(serverConfiguration.FullTextSearchConnectionSettings);
            var parameterGroupRepository =
                new ParameterGroupRepository(new ParameterGroupsGateway(referenceGateway));
            var objectRepository = new ObjectRepository(referenceGateway);

            return new ObjectUpdatedEventHandler(objectDocumentService, parameterGroupRepository, objectRepository,
                serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Receives an ObjectRepositoryFactory bound to the database and session instead of a ready
        /// repository, and the parameter group gateway uses the same pair.
        /// </summary>
        public static ObjectCheckedInEventHandler CreateObjectCheckedInEventHandler(DatabaseGateway database,
            ClientSessionData session, ServerConfiguration serverConfiguration)
        {
            var objectDocumentService = new ObjectDocumentService(serverConfiguration.FullTextSearchConnectionSettings);
            var parameterGroupRepository =
                new ParameterGroupRepository(new ParameterGroupsGateway(database, session));
            var objectRepositoryFactory = new ObjectRepositoryFactory(database, session);

            return new ObjectCheckedInEventHandler(objectDocumentService, parameterGroupRepository,
                objectRepositoryFactory, serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Built exactly like the check-in handler, with the same three collaborators.
        /// </summary>
        public static ObjectUndoCheckedOutEventHandler CreateObjectUndoCheckedOutEventHandler(DatabaseGateway database,
            ClientSessionData session, ServerConfiguration serverConfiguration)
        {
            var objectDocumentService = new ObjectDocumentService(serverConfiguration.FullTextSearchConnectionSettings);
            var parameterGroupRepository =
                new ParameterGroupRepository(new ParameterGroupsGateway(database, session));
            var objectRepositoryFactory = new ObjectRepositoryFactory(database, session);

            return new ObjectUndoCheckedOutEventHandler(objectDocumentService, parameterGroupRepository,
                objectRepositoryFactory, serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Also mirrors the check-in handler; only the handler type differs.
        /// </summary>
        public static ObjectCheckedOutEventHandler CreateObjectCheckedOutEventHandler(DatabaseGateway database,
            ClientSessionData session, ServerConfiguration serverConfiguration)
        {
            var objectDocumentService = new ObjectDocumentService(serverConfiguration.FullTextSearchConnectionSettings);
            var parameterGroupRepository =
                new ParameterGroupRepository(new ParameterGroupsGateway(database, session));
            var objectRepositoryFactory = new ObjectRepositoryFactory(database, session);

            return new ObjectCheckedOutEventHandler(objectDocumentService, parameterGroupRepository,
                objectRepositoryFactory, serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Needs no database: the handler gets only the index and pipeline services over the
        /// configured connection, plus the enabled flag.
        /// </summary>
        public static ParameterGroupsDeletedEventHandler CreateParameterGroupsDeletedEventHandler(
            ServerConfiguration serverConfiguration)
        {
            var objectPipelineService = new ObjectPipelineService(serverConfiguration.FullTextSearchConnectionSettings);
            var objectIndexService = new ObjectIndexService(serverConfiguration.FullTextSearchConnectionSettings);

            return new ParameterGroupsDeletedEventHandler(objectIndexService, objectPipelineService,
                serverConfiguration.FullTextSearchingEnabled);
        }

        /// <summary>
        /// Repeats the object graph of CreateReferenceActivatedEventHandler but wraps the
        /// ParameterGroupIndexService in ReferenceGroupService, which receives neither a logger nor
        /// the enabled flag.
        /// </summary>
        public static ReferenceGroupService CreateReferenceGroupService(DatabaseGateway database, 
            ServerConfiguration serverConfiguration)
        {
            var connectionSettings = serverConfiguration.FullTextSearchConnectionSettings;

            var objectIndexService = new ObjectIndexService(connectionSettings);
            var objectPipelineService = new ObjectPipelineService(connectionSettings);
            var maxBulkSize = new MegabyteCount(FullTextSearchOptions.HttpMaxContentLength).ToBytes();
            var objectDocumentBulkService = new ObjectDocumentBulkService(connectionSettings, maxBulkSize);
            var objectDataPageReaderFactory = new ObjectDataPageReaderFactory(database);
            var objectBulkIndexer = new ObjectBulkIndexer(objectDocumentBulkService, objectDataPageReaderFactory,
                _bulkIndexBatchSize);
            var parameterGroupIndexService =
                new ParameterGroupIndexService(objectIndexService, objectPipelineService, objectBulkIndexer);

            return new ReferenceGroupService(parameterGroupIndexService);
        }

        /// <summary>
        /// File indexing uses a separate limit, FileFullTextSearchOptions.HttpMaxContentLength,
        /// converted from megabytes to bytes; that one value goes to both FileDocumentService and
        /// IndexFilesInStorageService.
        /// </summary>
        public static IndexUploadedFileHandler CreateIndexUploadedFileHandler(FileServerConfiguration serverConfiguration)
        {
            var maxBulkSizeOnDisk = new MegabyteCount(FileFullTextSearchOptions.HttpMaxContentLength).ToBytes();
            var bulkService = new FileDocumentService(serverConfiguration.FullTextSearchConnectionSettings, 
                maxBulkSizeOnDisk);
            // File lengths are read from the local disk through this FileSystem.
            var windowsFileSystem = new WindowsFileSystem.FileSystem();

            // This extractor may hold no format extractors when the archive plug-in is
            // unavailable, in which case it returns no text for any file.
            var formatTextExtractor = new IndexedTextExtractor(NLog.Extensions.NLogHelper.Log);
            var serviceLogger = NLog.Extensions.NLogHelper.Log;
            var indexFilesInStorageService = new IndexFilesInStorageService(bulkService,
                windowsFileSystem, formatTextExtractor,
                serviceLogger,
                maxBulkSizeOnDisk);
            // The handler receives the whole file server configuration rather than a separate
            // enabled flag.
            var handler = new IndexUploadedFileHandler(indexFilesInStorageService, serverConfiguration);

            return handler;
        }
    }

    /// <summary>
    /// Creates a search-term converter on each call, bound to one database and client session; the
    /// stored server configuration supplies the connection settings and the enabled flag.
    /// </summary>
    public class FullTextSearchTermConverterFactory : IFullTextSearchTermConverterFactory
    {
        private readonly ServerConfiguration _serverConfiguration;

        public FullTextSearchTermConverterFactory(ServerConfiguration serverConfiguration)
        {
            _serverConfiguration = serverConfiguration;
        }

        public IFullTextSearchTermConverter Create(DatabaseGateway database, ClientSessionData clientSessionData)
        {
            // Passed to FullTextSearchService as its maximum result object count.
            var maxResultObjectCount = 300;

            var elasticSearchSearchService =
                new FullTextSearchService(_serverConfiguration.FullTextSearchConnectionSettings, maxResultObjectCount, 
                    clientSessionData.ClientViewId);
            // CachingFullTextSearchService wraps the Elasticsearch search service and receives
            // this tuple of an integer and CacheOptions built from a 5-second and a 30-second
            // span.
            var cacheOptions = (10000, new CacheOptions(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(30)));
            var searchService = new CachingFullTextSearchService(elasticSearchSearchService, cacheOptions);

            // Both this query handler and the search service are scoped to the session's
            // ClientViewId, and the version filter is built over this handler.
            var actualObjectVersionQueryHandler =
                new GetActualObjectVersionQueryHandler(database, clientSessionData.ClientViewId);
            var actualObjectVersionFilter = new ActualObjectVersionFilter(actualObjectVersionQueryHandler);

            // Parameter groups are read through the database and the same client session.
            var parameterGroupsGateway = new ParameterGroupsGateway(database, clientSessionData);
            var parameterGroupRepository = new ParameterGroupRepository(parameterGroupsGateway);

            var searchQueryFactory = new SearchQueryFactory();

            return new FullTextSearchTermConverter(searchService, parameterGroupRepository, actualObjectVersionFilter,
                searchQueryFactory, _serverConfiguration.FullTextSearchingEnabled);
        }
    }
}
