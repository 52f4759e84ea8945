using System.IO;
using System.Text;

namespace SelroLia.DOCs.Common.PreprocessorReaders
{
    /// <summary>
    /// Reads preprocessor source lines from the Stream that a derived reader opens (a file, an
    /// embedded resource). Open wraps it in a StreamReader with the reader's Encoding; Close
    /// releases both.
    /// </summary>
    internal abstract class PreprocessorStreamReader : BasePreprocessorReader
    {
        private StreamReader _reader;

        protected PreprocessorStreamReader( Encoding encoding )
            : base(null, encoding)
        {
        }

        protected Stream Stream { get; set; }

        public override bool IsOpen => _reader != null;

        public override bool CanRead => _reader != null && !_reader.EndOfStream;

        /// <summary>
        /// False when there is no stream to read (a missing resource) or the reader is already
        /// open.
        /// </summary>
        public override bool Open()
        {
            if ( IsOpen || Stream == null )
                return false;

            _reader = new StreamReader(Stream, Encoding);
            CurrentLineNumber = 0;
            Current = null;
            return true;
        }

        public override bool Close()
        {
            if ( !IsOpen )
                return false;

            _reader.Dispose();
            _reader = null;
            Stream = null;
            return true;
        }

        public override bool MoveNext()
        {
            Current = ReadLine();
            return Current != null;
        }

        public override string ReadLine()
        {
            var line = _reader?.ReadLine();
            if ( line != null )
                CurrentLineNumber++;
            return line;
        }

        public override string ReadAllLines()
        {
            return _reader?.ReadToEnd();
        }
    }
}
