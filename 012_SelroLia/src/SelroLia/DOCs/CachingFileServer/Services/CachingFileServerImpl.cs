using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Server;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelroLia.DOCs.CachingFileServer.Services
{
	using FileContracts = FileServer.Contract;
	using RPC = RPC.Services;

	using NLog;

	/// <summary>
	/// Each RPC handler opens a RequestMethodSession, checks the request's auth token against the
	/// requested file ids, passes the work to FileGateway, and turns exceptions into result.Error,
	/// so failures come back as results instead of propagating.
	/// </summary>
	internal sealed class CachingFileServerImpl : FileServer.Contract.CachingFileServer
	{
		/// <summary>
		/// The token is verified against an AuthInfo built from the token's client and the caller's
		/// endpoint address, so the check depends on where the call comes from; content holds the
		/// bytes of the requested ids.
		/// </summary>
		private static void ValidateAuthToken(ServerCallContext context, AuthenticationService.Contract.FileAuthToken token, byte[] content)
		{
			AuthenticationService.Contract.AuthInfo authInfo = new AuthenticationService.Contract.AuthInfo(token.Client, context.GetEndpointAddress());
			token.AuthTokenData.Verify(authInfo, content);
		}

		private static void ValidateAuthToken(ServerCallContext context, AuthenticationService.Contract.FileAuthToken token, int fileId)
		{
			// The id becomes the 4 bytes that BitConverter gives in this machine's byte order, so
			// the signing side must encode the id the same way.
			ValidateAuthToken(context, token, BitConverter.GetBytes(fileId));
		}

		private static void ValidateAuthToken(ServerCallContext context, AuthenticationService.Contract.FileAuthToken token, int[] fileIds)
		{
			ValidateAuthToken(context, token, Common.Helpers.BytesConverter.Get(fileIds));
		}

		/// <summary>
		/// Ids keep the order of message.Files, and an empty list gives an empty array.
		/// </summary>
		private static int[] GetFileIds(DownloadCachingFiles message)
		{
			List<DownloadCachingFileInfo> files = message.Files;
			int[] fileIds = new int[files.Count];
			for (int i = 0; i < files.Count; i++)
				fileIds[i] = files[i].Id;
			return fileIds;
		}

		public override ValueTask<FileContracts.RequestResult> CheckVersion(int version, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				FileContracts.RequestResult result = new FileContracts.RequestResult();
				// Only exactly 19 passes; any other value, higher or lower, gets
				// VersionNotSupported, with 19 passed to the error builder.
				if (version != 19)
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.VersionNotSupported, 19);

				return new ValueTask<FileContracts.RequestResult>(result);
			}
		}

		public override async ValueTask<FileContracts.FilePropertiesRequestResult> GetFileProperties(CachingFilePropertiesRequest request, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				FileContracts.FilePropertiesRequestResult result = new FileContracts.FilePropertiesRequestResult();

				try
				{
					// Validation runs inside the try, so a rejected token comes back through the
					// generic catch as result.Error built from session.Method.
					ValidateAuthToken(context, request.AuthToken, request.Id);

					result = await FileGateway.FillFileProperties(request, result, context).ConfigureAwait(false);
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, request.Storage);
				}
				catch (Exception ex)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
				return result;
			}
		}

		public override async ValueTask<FileContracts.FilePropertiesRequestResult> GetFileContainerProperties(CachingFilePropertiesRequest request, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				FileContracts.FilePropertiesRequestResult result = new FileContracts.FilePropertiesRequestResult();

				try
				{
					ValidateAuthToken(context, request.AuthToken, request.Id);

					result = await FileGateway.FillFileContainerProperties(request, result, context).ConfigureAwait(false);
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, request.Storage);
				}
				catch (Exception ex)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
				return result;
			}
		}

		public override async ValueTask<RPC.Message<DownloadFileResult>> DownloadFile(DownloadCachingFile message, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				DownloadFileResult result = new DownloadFileResult();
				System.IO.Stream stream = null;

				try
				{
					ValidateAuthToken(context, message.AuthToken, message.Id);

					// stream stays null if validation or the download throws, and Message.Create
					// then gets a null stream along with the error.
					stream = await FileGateway.DownloadFile(message, result, context).ConfigureAwait(false);

					// This is skipped whenever the download threw.
					FileGateway.DeleteOldVersions(message.Id, message.Version);
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, message.Storage);
				}
				catch (Exception ex)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
				return RPC.Message.Create(result, stream);
			}
		}

		public override async ValueTask<RPC.Message<DownloadFilesResult>> DownloadFiles(DownloadCachingFiles message, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				DownloadFilesResult result = new DownloadFilesResult();
				System.IO.Stream stream = null;
				System.IO.Stream[] streams = null;
				DownloadCachingFile fileMessage = null;

				try
				{
					int[] fileIds = GetFileIds(message);
					long[] sizes = new long[fileIds.Length];
					streams = new System.IO.Stream[fileIds.Length];

					// One token covers the whole batch: it is checked against all ids joined in
					// request order, so reordering or dropping a file changes the bytes being
					// verified.
					ValidateAuthToken(context, message.AuthToken, fileIds);

					for (int i = 0; i < message.Files.Count; i++)
					{
						DownloadCachingFileInfo file = message.Files[i];

						// Each entry becomes a single-file request so that
						// FileGateway.DownloadFile can be reused; only the per-file
						// FileServerAuthToken is carried over, not the batch token.
						fileMessage = new DownloadCachingFile
						{
							Id = file.Id,
							Version = file.Version,
							Storage = file.Storage,
							RealServer = file.RealServer,
							FileName = file.FileName,
							FileServerAuthToken = file.FileServerAuthToken
						};

						DownloadFileResult fileResult = new DownloadFileResult();

						streams[i] = await FileGateway.DownloadFile(fileMessage, fileResult, context).ConfigureAwait(false);
						sizes[i] = fileResult.Size;

						// Old versions are pruned before the error check, so this also runs for a
						// file whose fileResult reports an error.
						FileGateway.DeleteOldVersions(file.Id, file.Version);

						if (fileResult.Error != null)
						{
							result.Error = fileResult.Error;
							// Stopping at the first failing file leaves the later slots in streams
							// null; the cleanup below skips them through ?.
							break;
						}
					}
					// Ids, Sizes and the combined stream are filled only when every file
					// succeeded, with sizes[i] taken from the same download as streams[i].
					if (result.Error == null)
					{
						result.Ids = fileIds;
						result.Sizes = sizes;

						stream = new Common.Helpers.ConcatenatedStream(streams);
					}
				}
				catch (StorageNotFoundException)
				{
					// fileMessage is the last per-file request built, so the error names that
					// file's storage; it is null if the exception came before the loop built one.
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, fileMessage?.Storage);
				}
				catch (Exception ex)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
				// When no combined stream was handed out, because of an error, a break or an
				// exception, every per-file stream that was opened is disposed here; on success
				// they go out inside the ConcatenatedStream instead.
				if (stream == null && streams != null)
				{
					foreach (System.IO.Stream openStream in streams)
						openStream?.Dispose();
				}
				return RPC.Message.Create(result, stream);
			}
		}

		public override async ValueTask<FileContracts.AuthInfoRequestResult> GetFileServerAuthInfo(string fileServer, ServerCallContext context)
		{
			using (var session = new RequestMethodSession(context))
			{
				FileContracts.AuthInfoRequestResult result = new FileContracts.AuthInfoRequestResult();

				try
				{
					// The gateway writes its answer into result, and only exceptions are mapped
					// here; no auth token is checked for this call.
					await FileGateway.GetFileServerChannelName(fileServer, result, context).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, ex);
				}
				return result;
			}
		}
	}
}
