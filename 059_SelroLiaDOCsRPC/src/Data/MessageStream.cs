using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Data
{
	/// <summary>
	/// Read-only stream over data that arrives in parts (messages of a streaming call). A
	/// subclass's ReadAsync pulls parts while CanReadData says more is needed, hands each to
	/// ReadData, and returns ReadCore's result.
	/// </summary>
	public abstract class MessageStream : Stream
	{
		private readonly Queue<ArraySegment<byte>> _parts = new Queue<ArraySegment<byte>>();
		private int _buffered;
		private long _position;

		protected MessageStream()
		{
		}

		protected MessageStream(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}

		/// <summary>
		/// The token of the call the stream belongs to; used by synchronous reads.
		/// </summary>
		protected CancellationToken CancellationToken { get; }

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;

		public override long Length => throw new NotSupportedException();

		public override long Position
		{
			get => _position;
			set => throw new NotSupportedException();
		}

		/// <summary>
		/// True while the buffered bytes are fewer than the count asked for, i.e. another part
		/// should be pulled before reading.
		/// </summary>
		protected bool CanReadData(int offset, int count)
		{
			return _buffered < count;
		}

		/// <summary>
		/// Buffers a received part. The bytes are copied, so the caller may reuse its buffer.
		/// </summary>
		protected void ReadData(ArraySegment<byte> data, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (data.Array == null || data.Count == 0)
				return;

			var copy = new byte[data.Count];
			Buffer.BlockCopy(data.Array, data.Offset, copy, 0, data.Count);
			_parts.Enqueue(new ArraySegment<byte>(copy));
			_buffered += copy.Length;
		}

		/// <summary>
		/// Copies up to count buffered bytes into buffer; 0 means the data is exhausted.
		/// </summary>
		protected int ReadCore(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));

			int read = 0;
			while (read < count && _parts.Count > 0)
			{
				var part = _parts.Peek();
				int n = Math.Min(count - read, part.Count);
				Buffer.BlockCopy(part.Array, part.Offset, buffer, offset + read, n);
				read += n;

				_parts.Dequeue();
				if (n < part.Count)
				{
					// Keep the rest of the part at the head of the queue.
					var rest = new Queue<ArraySegment<byte>>();
					rest.Enqueue(new ArraySegment<byte>(part.Array, part.Offset + n, part.Count - n));
					while (_parts.Count > 0)
						rest.Enqueue(_parts.Dequeue());
					while (rest.Count > 0)
						_parts.Enqueue(rest.Dequeue());
				}
			}

			_buffered -= read;
			_position += read;
			return read;
		}

		public abstract override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);

		public override int Read(byte[] buffer, int offset, int count)
		{
			return ReadAsync(buffer, offset, count, CancellationToken).GetAwaiter().GetResult();
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
