/*
 * Carries one gRPC call's traffic over a pipe stream as frames: a 4-byte length, a
 * TransportMessage body serialized with DataContractSerializer and, for PayloadInfo messages, the
 * raw payload bytes. A writer builds a WriteTransaction, chains frame methods onto its in-memory
 * buffer and then calls Commit, which copies the whole buffer to the pipe. ReadAsync does the
 * reverse: it reads the length, then the body, then as many payload bytes as the body's
 * PayloadInfo.Size announces, and it reports a closed or broken pipe as null. ToEntries and
 * ToMetadata convert headers and trailers between gRPC Metadata and the serializable entry list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.GRPC.NamedPipe.Transport;

namespace SelroLia.DOCs.GRPC.NamedPipe.Internal
{
	/// <summary>
	/// One call's connection. A frame is a 4-byte length, the TransportMessage serialized by
	/// DataContractSerializer and, for a payload, the payload bytes. Writes are grouped in a
	/// transaction and committed under a lock, so frames of concurrent writers never interleave.
	/// </summary>
	internal sealed class NamedPipeTransport : IDisposable
	{
		/// <summary>
		/// A single static serializer is shared by every transport and is used both to write frames
		/// and to read them.
		/// </summary>
		private static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(TransportMessage));

		private readonly PipeStream _pipe;
		private readonly object _writeLock = new object();

		public NamedPipeTransport(PipeStream pipe)
		{
			_pipe = pipe;
		}

		public WriteTransaction Write() => new WriteTransaction(this);

		internal void Commit(MemoryStream frames)
		{
			// The lock covers both the copy and the flush, so one transaction's frames all reach
			// the pipe before another committer's frames start.
			lock (_writeLock)
			{
				frames.WriteTo(_pipe);
				_pipe.Flush();
			}
		}

		internal static void WriteFrame(MemoryStream target, TransportMessage message, ArraySegment<byte> payload = default(ArraySegment<byte>))
		{
			var body = new MemoryStream();
			_serializer.WriteObject(body, message);

			// The prefix counts only the serialized body, not the payload, and BitConverter writes
			// it in the machine's byte order, which matches ReadAsync. For example, a 120-byte
			// body with a 5-byte payload adds 4 + 120 + 5 = 129 bytes to target.
			target.Write(BitConverter.GetBytes((int)body.Length), 0, 4);
			body.WriteTo(target);

			// A default segment, which has a null array, or an empty segment adds no bytes after
			// the body.
			if (payload.Array != null && payload.Count > 0)
				target.Write(payload.Array, payload.Offset, payload.Count);
		}

		/// <summary>
		/// Reads the next message and its payload; null at the end of the pipe.
		/// </summary>
		public async Task<(TransportMessage Message, byte[] Payload)?> ReadAsync(CancellationToken cancellationToken)
		{
			var lengthBytes = new byte[4];
			if (!await ReadExactlyAsync(lengthBytes, cancellationToken).ConfigureAwait(false))
				return null;

			var body = new byte[BitConverter.ToInt32(lengthBytes, 0)];
			if (!await ReadExactlyAsync(body, cancellationToken).ConfigureAwait(false))
				return null;

			var message = (TransportMessage)_serializer.ReadObject(new MemoryStream(body));
			byte[] payload = null;

			// Only a PayloadInfo frame has trailing bytes, and their count comes from the message
			// body rather than from the length prefix.
			if (message.DataCase == DataOneofCase.PayloadInfo)
			{
				// When Size is 0, ReadExactlyAsync returns true without reading, so an empty
				// message arrives as a zero-length array and not as null.
				payload = new byte[message.PayloadInfo.Size];
				if (!await ReadExactlyAsync(payload, cancellationToken).ConfigureAwait(false))
					return null;
			}

			return (message, payload);
		}

		/// <summary>
		/// Loops because one pipe read can return fewer bytes than requested. It returns false at
		/// end of stream or when the pipe breaks or is disposed, so ReadAsync drops a partly read
		/// frame and reports the end. A cancellation is not caught here and reaches the caller.
		/// </summary>
		private async Task<bool> ReadExactlyAsync(byte[] buffer, CancellationToken cancellationToken)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read;
				try
				{
					read = await _pipe.ReadAsync(buffer, offset, buffer.Length - offset, cancellationToken).ConfigureAwait(false);
				}
				catch (IOException)
				{
					return false;
				}
				catch (ObjectDisposedException)
				{
					return false;
				}

				// A read of 0 bytes means the other end has closed the pipe.
				if (read == 0)
					return false;
				offset += read;
			}

			return true;
		}

		public void Dispose()
		{
			_pipe.Dispose();
		}

		internal static List<MetadataEntry> ToEntries(Metadata metadata)
		{
			var result = new List<MetadataEntry>();
			if (metadata == null)
				return result;

			foreach (var entry in metadata)
			{
				// A binary entry keeps its bytes and a text entry keeps its string, so only one of
				// the two fields is set.
				result.Add(entry.IsBinary
					? new MetadataEntry { Key = entry.Key, ValueBytes = entry.ValueBytes }
					: new MetadataEntry { Key = entry.Key, Value = entry.Value });
			}

			return result;
		}

		internal static Metadata ToMetadata(List<MetadataEntry> entries)
		{
			var result = new Metadata();
			if (entries == null)
				return result;

			foreach (var entry in entries)
			{
				// On the way back the key's binary suffix decides the kind, and a missing value is
				// replaced by an empty one.
				if (entry.Key.EndsWith(Metadata.BinaryHeaderSuffix, StringComparison.Ordinal))
					result.Add(entry.Key, entry.ValueBytes ?? new byte[0]);
				else
					result.Add(entry.Key, entry.Value ?? string.Empty);
			}

			return result;
		}
	}

	/// <summary>
	/// Messages gathered for one write to the pipe.
	/// </summary>
	internal sealed class WriteTransaction
	{
		private readonly NamedPipeTransport _transport;
		private readonly MemoryStream _frames = new MemoryStream();

		public WriteTransaction(NamedPipeTransport transport)
		{
			_transport = transport;
		}

		public WriteTransaction RequestInit(string methodFullName, DateTime? deadline)
		{
			// A null deadline or DateTime.MaxValue means no deadline and is sent as 0 ticks. Any
			// other deadline is sent as UTC ticks, which ServerConnection.Start reads back as a
			// UTC DateTime.
			long ticks = deadline == null || deadline.Value == DateTime.MaxValue ? 0 : deadline.Value.ToUniversalTime().Ticks;
			NamedPipeTransport.WriteFrame(_frames, new TransportMessage
			{
				DataCase = DataOneofCase.RequestInit,
				RequestInit = new RequestInit { MethodFullName = methodFullName, DeadlineTicks = ticks },
			});
			return this;
		}

		public WriteTransaction Headers(Metadata headers)
		{
			NamedPipeTransport.WriteFrame(_frames, new TransportMessage
			{
				DataCase = DataOneofCase.Headers,
				Headers = new Headers { Metadata = NamedPipeTransport.ToEntries(headers) },
			});
			return this;
		}

		public WriteTransaction Payload(ArraySegment<byte> payload)
		{
			NamedPipeTransport.WriteFrame(_frames, new TransportMessage
			{
				DataCase = DataOneofCase.PayloadInfo,
				PayloadInfo = new PayloadInfo { Size = payload.Count },
			}, payload);
			return this;
		}

		public WriteTransaction RequestStreamEnd() => Control(Transport.RequestControl.StreamEnd);

		public WriteTransaction Cancel() => Control(Transport.RequestControl.Cancel);

		private WriteTransaction Control(RequestControl control)
		{
			NamedPipeTransport.WriteFrame(_frames, new TransportMessage
			{
				DataCase = DataOneofCase.RequestControl,
				RequestControl = control,
			});
			return this;
		}

		public WriteTransaction Trailers(StatusCode statusCode, string statusDetail, Metadata trailers)
		{
			NamedPipeTransport.WriteFrame(_frames, new TransportMessage
			{
				DataCase = DataOneofCase.Trailers,
				Trailers = new Trailers { StatusCode = (int)statusCode, StatusDetail = statusDetail, Metadata = NamedPipeTransport.ToEntries(trailers) },
			});
			return this;
		}

		/// <summary>
		/// The buffer is not cleared, so calling Commit a second time sends every frame again.
		/// </summary>
		public void Commit()
		{
			_transport.Commit(_frames);
		}
	}
}
