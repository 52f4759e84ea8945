using System;
using System.IO;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// A file that FilesManager created in the session's temporary folder. Disposing it deletes
    /// the file and tells FilesManager through DisposeEvent, which forgets it.
    /// </summary>
    public sealed class TemporaryFile : IDisposable
    {
        private int _disposed;

        public TemporaryFile( string fileName, string directory, Guid guid )
        {
            FileName = fileName;
            Directory = directory;
            Guid = guid;
        }

        public string FileName { get; }

        public string Directory { get; }

        public Guid Guid { get; }

        public string FullPath => Path.Combine(Directory, FileName);

        public event Action<TemporaryFile> DisposeEvent;

        public FileStream OpenFileStream( FileMode mode, FileAccess access, FileShare share )
        {
            return new FileStream(FullPath, mode, access, share);
        }

        public void Dispose()
        {
            if ( System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0 )
                return;

            try
            {
                if ( File.Exists(FullPath) )
                    File.Delete(FullPath);
            }
            catch ( IOException )
            {
                // A file still open elsewhere stays until the session folder is cleaned.
            }
            catch ( UnauthorizedAccessException )
            {
            }

            DisposeEvent?.Invoke(this);
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }
    }
}
