using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.GRPC.Communication;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

// GrpcChannelService takes ServerMessages from this namespace (its using SelroLia.DOCs.RPC.Services.Invocation).
namespace SelroLia.DOCs.RPC.Services.Invocation
{
	/// <summary>
	/// Серверная обертка над отправкой сообщений: the server-side counterpart of ClientMessages.
	/// Writes a stream as byte chunks of StreamHelper.DefaultBufferSize, the typed data of a message
	/// going in the first chunk only. The call's response stream ends when the handler returns.
	/// </summary>
	internal static class ServerMessages
	{
		/// <summary>
		/// Sends the bytes of the stream; a null stream sends nothing.
		/// </summary>
		public static async Task WriteAsync(IServerStreamWriter<ParametersWrapper<ArraySegment<byte>>> responseStream, Stream stream,
			CancellationToken cancellationToken)
		{
			if (stream == null)
				return;

			if (stream.CanSeek && stream.Position != 0)
				stream.Seek(0, SeekOrigin.Begin);

			byte[] buffer = SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Rent(SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize);
			int bytesRead;
			while ((bytesRead = await ClientMessages.ReadBlockAsync(stream, buffer, SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize, cancellationToken).ConfigureAwait(false)) > 0)
			{
				await responseStream.WriteAsync(new ParametersWrapper<ArraySegment<byte>>(new ArraySegment<byte>(buffer, 0, bytesRead))).ConfigureAwait(false);
				if (bytesRead < SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize)
					break;
			}
			SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Return(buffer, false);
		}

		/// <summary>
		/// Sends the message's data with its bytes: the data goes in the first chunk; a message
		/// without bytes sends its data alone; a null message sends nothing.
		/// </summary>
		public static async Task WriteAsync<TResponse>(IServerStreamWriter<GrpcMessage<TResponse>> responseStream, Message<TResponse> message,
			CancellationToken cancellationToken)
		{
			if (message == null)
				return;

			TResponse data = await message.GetDataAsync().ConfigureAwait(false);
			Stream stream = message.Stream;
			bool dataIsWritten = false;

			if (stream != null)
			{
				if (stream.CanSeek && stream.Position != 0)
					stream.Seek(0, SeekOrigin.Begin);

				byte[] buffer = SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Rent(SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize);
				int bytesRead;
				while ((bytesRead = await ClientMessages.ReadBlockAsync(stream, buffer, SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize, cancellationToken).ConfigureAwait(false)) > 0)
				{
					await responseStream.WriteAsync(new GrpcMessage<TResponse>(buffer, bytesRead, data)).ConfigureAwait(false);
					dataIsWritten = true;
					if (bytesRead < SelroLia.DOCs.Common.Helpers.StreamHelper.DefaultBufferSize)
						break;

					// The data travels once, with the first chunk.
					data = default;
				}
				SelroLia.DOCs.Common.Helpers.ArrayBuffers<byte>.Return(buffer, false);
			}

			if (!dataIsWritten && data != null)
			{
				await responseStream.WriteAsync(new GrpcMessage<TResponse>(data)).ConfigureAwait(false);
			}
		}
	}
}
