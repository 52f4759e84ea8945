/*
 * Turns the client's sequence of import messages into a forward-only, read-only Stream. Each Read
 * copies bytes from the current message's data segment and fetches the next message when that
 * segment runs out. Once the request reader reports no more messages, every later Read returns 0.
 * Seeking, Length, setting Position and writing all throw NotSupportedException.
 */
using System;
using System.IO;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Входной поток импортируемых данных: читает по порядку блоки <see cref="ImportMessage.Data"/>,
    /// которые приходят от клиента через <see cref="RequestReader{TRequest}"/>.
    /// Только чтение вперёд; <see cref="Position"/> - число уже прочитанных байтов.
    /// </summary>
    internal sealed class ImportStream : Stream
    {
        private readonly RequestReader<ImportMessage> _request;
        /// <summary>
        /// Data segment of the message being read, with _offset counting the bytes of it already
        /// copied; a default segment (null array) means no message is held yet.
        /// </summary>
        private ArraySegment<byte> _current;
        private int _offset;
        private long _position;
        /// <summary>
        /// Set at the end of the request, so MoveNextAsync is never called again after the reader
        /// has finished.
        /// </summary>
        private bool _completed;

        public ImportStream(RequestReader<ImportMessage> request)
        {
            _request = request ?? throw new ArgumentNullException(nameof(request));
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (count == 0)
                return 0;

            // Empty messages are skipped; 0 is returned only when the client has sent everything.
            while (_current.Array == null || _offset >= _current.Count)
            {
                // Stream.Read is synchronous, so this blocks the calling thread until the next
                // message arrives or the request ends.
                if (_completed || !_request.MoveNextAsync().AsTask().GetAwaiter().GetResult())
                {
                    _completed = true;
                    return 0;
                }

                // A null message or one without data gives a default segment, which the loop
                // condition treats as empty and skips.
                _current = _request.Current?.Data ?? default;
                _offset = 0;
            }

            // A read never spans two messages: with 10 bytes left and count 4096 it returns 10,
            // and the next call moves on to the next message.
            int read = Math.Min(count, _current.Count - _offset);
            Buffer.BlockCopy(_current.Array, _current.Offset + _offset, buffer, offset, read);
            _offset += read;
            _position += read;
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
