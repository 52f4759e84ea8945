/*
 * Wraps another stream and reports byte counts through two abstract hooks: subclasses implement
 * OnRead and OnWrite and use the protected ITrafficMeter to record traffic. Every Stream member is
 * sealed and forwarded to the inner stream, so subclasses can add counting but cannot change
 * stream behaviour. Reads report the byte count the inner stream actually returned, and
 * synchronous writes report the requested count once the inner call returns. Closing or disposing
 * the wrapper also disposes the inner stream.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions
{
	internal abstract class TrafficMeterStream : Stream
	{
		private readonly Stream _innerStream;
		protected readonly ITrafficMeter _trafficMeter;

		/// <summary>
		/// Called with the byte count of each completed read, including from ReadAsync
		/// continuations that ConfigureAwait(false) may run on a pool thread.
		/// </summary>
		protected abstract void OnRead(int bytesRead);

		protected abstract void OnWrite(int bytesWrite);

		protected TrafficMeterStream(Stream innerStream, ITrafficMeter trafficMeter)
		{
			// Both arguments are required: a null stream or meter throws here, so the hooks never
			// see a null meter.
			_innerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
			_trafficMeter = trafficMeter ?? throw new ArgumentNullException(nameof(trafficMeter));
		}

		#region Stream methods

		public sealed override long Position
		{
			get
			{
				return _innerStream.Position;
			}
			set
			{
				_innerStream.Position = value;
			}
		}

		public sealed override long Length
		{
			get
			{
				return _innerStream.Length;
			}
		}

		public sealed override bool CanWrite
		{
			get
			{
				return _innerStream.CanWrite;
			}
		}

		public sealed override bool CanTimeout
		{
			get
			{
				return _innerStream.CanTimeout;
			}
		}

		public sealed override bool CanSeek
		{
			get
			{
				return _innerStream.CanSeek;
			}
		}

		public sealed override bool CanRead
		{
			get
			{
				return _innerStream.CanRead;
			}
		}

		public sealed override int ReadTimeout
		{
			get
			{
				return _innerStream.ReadTimeout;
			}
			set
			{
				_innerStream.ReadTimeout = value;
			}
		}

		public sealed override int WriteTimeout
		{
			get
			{
				return _innerStream.WriteTimeout;
			}
			set
			{
				_innerStream.WriteTimeout = value;
			}
		}

		/// <summary>
		/// Not counted here; the bytes are reported in EndRead, once the read has finished and its
		/// size is known.
		/// </summary>
		public sealed override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			return _innerStream.BeginRead(buffer, offset, count, callback, state);
		}

		public sealed override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			// The count is reported as soon as the write is started, before EndWrite completes it,
			// and EndWrite reports nothing.
			var result = _innerStream.BeginWrite(buffer, offset, count, callback, state);
			OnWrite(count);
			return result;
		}

		public sealed override void Close()
		{
			_innerStream.Close();
		}

		public sealed override Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
		{
			// Goes straight to the inner stream, so bytes copied this way do not pass through
			// OnRead.
			return _innerStream.CopyToAsync(destination, bufferSize, cancellationToken);
		}

		public sealed override int EndRead(IAsyncResult asyncResult)
		{
			var bytesRead = _innerStream.EndRead(asyncResult);
			OnRead(bytesRead);
			return bytesRead;
		}

		public sealed override void EndWrite(IAsyncResult asyncResult)
		{
			_innerStream.EndWrite(asyncResult);
		}

		public sealed override void Flush()
		{
			_innerStream.Flush();
		}

		public sealed override Task FlushAsync(CancellationToken cancellationToken)
		{
			return _innerStream.FlushAsync(cancellationToken);
		}

		public sealed override int Read(byte[] buffer, int offset, int count)
		{
			var bytesRead = _innerStream.Read(buffer, offset, count);
			// Reports the bytes actually read, which can be fewer than count and is 0 at the end
			// of the stream.
			OnRead(bytesRead);
			return bytesRead;
		}

		public sealed override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			var bytesRead = await _innerStream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
			OnRead(bytesRead);
			return bytesRead;
		}

		public sealed override int ReadByte()
		{
			var bytesRead = _innerStream.ReadByte();
			OnRead(1);
			return bytesRead;
		}

		public sealed override long Seek(long offset, SeekOrigin origin)
		{
			return _innerStream.Seek(offset, origin);
		}

		public sealed override void SetLength(long value)
		{
			_innerStream.SetLength(value);
		}

		public sealed override void Write(byte[] buffer, int offset, int count)
		{
			_innerStream.Write(buffer, offset, count);
			OnWrite(count);
		}

		public sealed override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			await _innerStream.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
			// Runs only after the awaited write completes, so a write that throws is not counted.
			OnWrite(count);
		}

		public sealed override void WriteByte(byte value)
		{
			_innerStream.WriteByte(value);
			OnWrite(1);
		}

		protected sealed override void Dispose(bool disposing)
		{
			_innerStream.Dispose();
		}

		#endregion
	}
}
