/*
 * Stands up a NamedPipeServer on a fresh pipe name with three handlers of a "Test" service, and
 * calls it through NamedPipeClient on the local machine. Every method uses a UTF-8 string
 * marshaller, so requests and replies are plain text. Each test disposes its server at the end,
 * and the unique pipe name keeps the tests apart. The tests cover a unary reply, a server stream,
 * a handler's RpcException with its trailers, a request serialized in two writes, and a method the
 * server never bound.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Grpc.Core;

using SelroLia.DOCs.GRPC.NamedPipe;

using Xunit;

namespace SelroLia.DOCs.Tests.Part045
{
	/// <summary>
	/// gRPC calls over the named-pipe transport GrpcServiceManager uses in named-pipe mode: the
	/// service is bound through NamedPipeServer.ServiceBinder and called through NamedPipeClient.
	/// </summary>
	public class NamedPipeTransportTests
	{
		/// <summary>
		/// Converts by UTF-8 both ways, so each message's payload is exactly the string's bytes.
		/// </summary>
		private static readonly Marshaller<string> Text = new Marshaller<string>(s => Encoding.UTF8.GetBytes(s), b => Encoding.UTF8.GetString(b));

		private static readonly Method<string, string> Echo = new Method<string, string>(MethodType.Unary, "Test", "Echo", Text, Text);
		private static readonly Method<string, string> Fail = new Method<string, string>(MethodType.Unary, "Test", "Fail", Text, Text);
		private static readonly Method<string, string> Split = new Method<string, string>(MethodType.ServerStreaming, "Test", "Split", Text, Text);

		private static NamedPipeServer Host(string pipeName)
		{
			var server = new NamedPipeServer(pipeName, 4);
			server.ServiceBinder.AddMethod(Echo, (string request, ServerCallContext context) => Task.FromResult("echo:" + request));
			// The cast names the unary delegate type, since a lambda with untyped parameters that
			// only throws gives AddMethod's overloads nothing to choose by. The status detail is
			// the request text, and the trailer carries error=detail.
			server.ServiceBinder.AddMethod(Fail, (UnaryServerMethod<string, string>)((request, context) =>
				throw new RpcException(new Status(StatusCode.FailedPrecondition, request), new Metadata { { "error", "detail" } })));
			server.ServiceBinder.AddMethod(Split, async (string request, IServerStreamWriter<string> writer, ServerCallContext context) =>
			{
				// Each comma-separated piece goes out as its own message: a,b,c yields a, b and c
				// in order.
				foreach (var part in request.Split(','))
				{
					await writer.WriteAsync(part);
				}
			});
			server.Start();
			return server;
		}

		[Fact]
		public async Task UnaryAndStreamingCalls_ReachTheBoundHandlers()
		{
			var pipeName = "SelroLiaDOCsTest" + Guid.NewGuid().ToString("N");
			using (Host(pipeName))
			{
				var client = new NamedPipeClient(".", pipeName);

				Assert.Equal("echo:abc", await client.AsyncUnaryCall(Echo, null, new CallOptions(), "abc"));

				using (var call = client.AsyncServerStreamingCall(Split, null, new CallOptions(), "a,b,c"))
				{
					var parts = new StringBuilder();
					// Reads until MoveNext returns false; GetStatus is asked only after the stream
					// has ended.
					while (await call.ResponseStream.MoveNext(default))
					{
						parts.Append(call.ResponseStream.Current);
					}
					Assert.Equal("abc", parts.ToString());
					Assert.Equal(StatusCode.OK, call.GetStatus().StatusCode);
				}
			}
		}

		[Fact]
		public async Task HandlerError_ReachesClient_WithStatusAndTrailers()
		{
			var pipeName = "SelroLiaDOCsTest" + Guid.NewGuid().ToString("N");
			using (Host(pipeName))
			{
				var client = new NamedPipeClient(".", pipeName);

				var error = await Assert.ThrowsAsync<RpcException>(async () => await client.AsyncUnaryCall(Fail, null, new CallOptions(), "broken"));

				Assert.Equal(StatusCode.FailedPrecondition, error.StatusCode);
				Assert.Equal("broken", error.Status.Detail);
				Assert.Equal("detail", error.Trailers.GetValue("error"));
			}
		}

		[Fact]
		public async Task Request_WrittenInTwoPieces_ArrivesWhole()
		{
			// A contextual serializer that asks the buffer writer twice, as protobuf does for
			// larger messages.
			var chunked = new Marshaller<string>((s, context) =>
			{
				var bytes = Encoding.UTF8.GetBytes(s);
				// For the 23-byte request, half is 11, so the writer receives 11 bytes and then
				// 12, each through its own GetSpan and Advance.
				var half = bytes.Length / 2;
				var writer = context.GetBufferWriter();
				bytes.AsSpan(0, half).CopyTo(writer.GetSpan(half));
				writer.Advance(half);
				bytes.AsSpan(half).CopyTo(writer.GetSpan(bytes.Length - half));
				writer.Advance(bytes.Length - half);
				context.Complete();
			}, context => Encoding.UTF8.GetString(context.PayloadAsNewBuffer()));
			// Uses the same service and method name as Echo, so the server's Echo handler, with
			// the plain Text marshaller, must read both pieces as one payload.
			var echo = new Method<string, string>(MethodType.Unary, "Test", "Echo", chunked, Text);

			var pipeName = "SelroLiaDOCsTest" + Guid.NewGuid().ToString("N");
			using (Host(pipeName))
			{
				var client = new NamedPipeClient(".", pipeName);

				Assert.Equal("echo:first half, second half", await client.AsyncUnaryCall(echo, null, new CallOptions(), "first half, second half"));
			}
		}

		[Fact]
		public async Task UnknownMethod_IsUnimplemented()
		{
			var pipeName = "SelroLiaDOCsTest" + Guid.NewGuid().ToString("N");
			using (Host(pipeName))
			{
				var client = new NamedPipeClient(".", pipeName);
				// Missing was never bound in Host, so the call gets Unimplemented rather than a
				// handler's status.
				var missing = new Method<string, string>(MethodType.Unary, "Test", "Missing", Text, Text);

				var error = await Assert.ThrowsAsync<RpcException>(async () => await client.AsyncUnaryCall(missing, null, new CallOptions(), "x"));

				Assert.Equal(StatusCode.Unimplemented, error.StatusCode);
			}
		}
	}
}
