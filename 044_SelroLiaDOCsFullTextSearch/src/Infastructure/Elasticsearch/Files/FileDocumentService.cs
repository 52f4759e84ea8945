/*
 * Sends file text to an Elasticsearch index through the low-level client. One Index overload reads
 * the file from disk, Base64-encodes it into a "data" field and routes it through the ingest
 * pipeline named like the index. The other overload posts already-extracted text straight into
 * "attachment.content". Both serialize with FileDocumentJsonConverter and reject bodies over the
 * byte limit before any request is sent. Every operation runs inside the connection-failure policy
 * and builds a fresh client from the connection settings. Exists searches with the file's version
 * as body, routed by its document id, and reports whether the total hit count is positive.
 */
using Elasticsearch.Net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.FullTextSearch.Extensions;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using System.IO;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FileDocumentService : IFileDocumentService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ByteCount _maxContentLength;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;
        /// <summary>
        /// Resolved once. The same name is used as the index and as the pipeline in the file
        /// overload.
        /// </summary>
        private readonly string _indexName = new IndexName(Texts.FileContentIndexName).Value;

        public FileDocumentService(FullTextSearchConnectionSettings connectionSettings, ByteCount maxContentLength)
        {
            _connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));
            _maxContentLength = maxContentLength ?? throw new ArgumentNullException(nameof(maxContentLength));
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public void Index(FileVersion file)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                string postData = GetPostData(file);

                // The limit applies to the whole serialized JSON in UTF-8 bytes, including Base64
                // growth of about four thirds: a 3 MB file yields a body of roughly 4 MB.
                if (ByteCount.GetTextLength(postData, Encoding.UTF8) > _maxContentLength)
                {
                    throw new HttpMaxContentLengthExceededException();
                }

                IElasticLowLevelClient client = CreateClient();

                IndexRequestParameters requestParameters = new IndexRequestParameters()
                {
                    Pipeline = _indexName
                };

                client.Index<StringResponse>(_indexName, new DocumentId(file), postData, requestParameters);
            });
        }

        public void Index(string text, FileId fileId, int fileVersion)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                string postData = GetPostData(text, fileId, fileVersion);

                if (ByteCount.GetTextLength(postData, Encoding.UTF8) > _maxContentLength)
                {
                    throw new HttpMaxContentLengthExceededException();
                }

                IElasticLowLevelClient client = CreateClient();

                // No pipeline is set here, since the body already holds extracted text under the
                // mapped field.
                client.Index<StringResponse>(_indexName, new DocumentId(fileId), postData);
            });
        }

        private string GetPostData(string text, FileId fileId, int fileVersion)
        {
            FileData document = new FileData(fileId, fileVersion, text);
            // The converter's field name decides where the text is written; "attachment.content"
            // matches the field in the index mapping.
            return JsonConvert.SerializeObject(document, Formatting.None, new FileDocumentJsonConverter("attachment.content"));
        }

        private string GetPostData(FileVersion file)
        {
            FileData document = new FileData(
                file.Id,
                file.Version,
                Read(file.FilePath));

            // "data" is the field the pipeline's attachment processor reads and then removes.
            return JsonConvert.SerializeObject(document, Formatting.None, new FileDocumentJsonConverter("data"));
        }

        private static string Read(string filePath)
        {
            // The whole file is copied into memory before encoding, so memory use grows with file
            // size.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var fileMemoryStream = fileStream.ToMemoryStream())
            {
                return fileMemoryStream.ToBase64String();
            }
        }

        public bool Exists(FileVersion fileVersion)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                IElasticLowLevelClient client = CreateClient();

                SearchRequestParameters requestParameters = new SearchRequestParameters
                {
                    Routing = new[] { (string)new DocumentId(fileVersion) }
                };

                IndexedFileVersion postData = new IndexedFileVersion()
                {
                    Version = fileVersion.Version
                };

                StringResponse response = client.Search<StringResponse>(_indexName, PostData.Serializable(postData), requestParameters);

                // A response without hits.hits counts as not found.
                if (!response.ContainsData("hits", "hits"))
                {
                    return false;
                }

                // Reads the hit total in the hits.total.value object form.
                int hitsCount = response.GetValue<int>("hits", "total", "value");
                return hitsCount > 0;
            });
        }

        private IElasticLowLevelClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings).LowLevel;
        }

        private class IndexedFileVersion
        {
            public int Version { get; set; }
        }
    }
}
