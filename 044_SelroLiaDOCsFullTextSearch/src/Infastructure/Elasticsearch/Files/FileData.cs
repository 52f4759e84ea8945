/*
 * Holds a file id, a version number and a text that FileDocumentJsonConverter writes as one
 * document. fileId and data must be non-null, while the version accepts any Int32.
 */
using System;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    internal class FileData
    {
        public FileData(FileId fileId, Int32 fileVersion, String data)
        {
            FileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
            FileVersion = fileVersion;
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public FileId FileId { get; }
        public Int32 FileVersion { get; }
        public String Data { get; }
    }
}
