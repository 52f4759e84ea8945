/*
 * Data carrier for an upload: file id, version number, path and storage name.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    public class UploadedFile
    {
        public int FileId { get; set; }
        
        public int FileVersion { get; set; }

        public string FilePath { get; set; }

        public string StorageName { get; set; }
    }
}
