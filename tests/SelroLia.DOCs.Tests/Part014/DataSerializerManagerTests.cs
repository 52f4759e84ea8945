using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// The RPC wire format: the product's error reply (ServiceError holding an ErrorData subclass)
	/// through DataSerializerManager, in each algorithm the transports pick.
	/// </summary>
	public class DataSerializerManagerTests
	{
		private sealed class FailingServer : ServiceServer
		{
		}

		[Theory]
		[InlineData(DataSerializerAlgorithm.SystemBinary)]
		[InlineData(DataSerializerAlgorithm.XmlFxc)]
		[InlineData(DataSerializerAlgorithm.Text)]
		[InlineData(DataSerializerAlgorithm.Json)]
		public void ServiceError_RoundTrips_WithItsErrorDataSubclass(DataSerializerAlgorithm algorithm)
		{
			var error = new ServiceError("Method", "code-7", new SessionErrorData("Session not found", true));

			byte[] bytes = DataSerializerManager.GetSerializer<ServiceError>(algorithm)(error);
			var copy = DataSerializerManager.GetDeserializer<ServiceError>(algorithm)(bytes);

			Assert.Equal("Method", copy.Type);
			Assert.Equal("code-7", copy.Code);
			var data = Assert.IsType<SessionErrorData>(copy.Error);
			Assert.Equal("Session not found", data.Message);
			Assert.True(data.KeepAlive);
		}

		[Fact]
		public void SegmentAndStreamForms_ReadWhatTheyWrite()
		{
			var error = new ServiceError("Segment", new RethrowErrorData("text"));

			var segment = DataSerializerManager.GetDefaultCustomSegmentSerializer<ServiceError>()(error);
			// The segment may lie inside a larger buffer: only its own bytes are read.
			var padded = new byte[segment.Count + 10];
			Buffer.BlockCopy(segment.Array, segment.Offset, padded, 5, segment.Count);
			var fromSegment = DataSerializerManager.GetDefaultCustomSegmentDeserializer<ServiceError>()(new ArraySegment<byte>(padded, 5, segment.Count));
			Assert.Equal("text", Assert.IsType<RethrowErrorData>(fromSegment.Error).Message);

			using (var stream = new MemoryStream())
			{
				DataSerializerManager.GetStreamSerializer<ServiceError>(DataSerializerAlgorithm.Text)(stream, error);
				stream.Position = 0;
				var fromStream = DataSerializerManager.GetStreamDeserializer<ServiceError>(DataSerializerAlgorithm.Text)(stream);
				Assert.Equal("Segment", fromStream.Type);
			}
		}

		[Fact]
		public void ServerFailure_ReachesTheClient_AsRethrowErrorDataWithTheExceptionText()
		{
			ServiceDetailException serverSide;
			try
			{
				throw new InvalidOperationException("disk is full");
			}
			catch (InvalidOperationException e)
			{
				serverSide = new FailingServer().OnError(e, "SaveFile");
			}

			// The reply goes over the wire in the transports' own format (default custom).
			byte[] reply = DataSerializerManager.GetDefaultCustomSerializer<ServiceError>()(serverSide.ServiceError);
			var received = DataSerializerManager.GetDefaultCustomDeserializer<ServiceError>()(reply);
			var clientSide = new ServiceDetailException(received);

			Assert.Equal("SaveFile", clientSide.Message);
			var rethrow = Assert.IsType<RethrowErrorData>(clientSide.Error);
			Assert.Contains("System.InvalidOperationException: disk is full", rethrow.Message);
		}

		// The event service link (060 and 029) serializes with MessagePack, in the segment form the
		// gRPC transport sends: a contract type read by its DataMember order (this one has no
		// parameterless constructor) keeps its values and its DateTime's kind, and the bytes come in
		// a pooled array, which the transport gives back once sent.
		[Fact]
		public void MessagePack_RoundTripsAContractType_AsTheTransportSendsIt()
		{
			var sent = new TaskExecutedData(Guid.NewGuid(), true, new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Unspecified), "done");

			var segment = DataSerializerManager.GetSegmentSerializer<TaskExecutedData>(DataSerializerAlgorithm.MessagePack)(sent);
			var received = DataSerializerManager.GetSegmentDeserializer<TaskExecutedData>(DataSerializerAlgorithm.MessagePack)(segment);
			ArrayBuffers<byte>.ReturnSegment(segment);

			Assert.Equal(sent.Guid, received.Guid);
			Assert.True(received.Success);
			Assert.Equal("done", received.Result);
			Assert.Equal(sent.ExecuteTime, received.ExecuteTime);
			Assert.Equal(DateTimeKind.Unspecified, received.ExecuteTime.Kind);
		}

		[Theory]
		[InlineData(DataSerializerAlgorithm.None, CommunicationMode.WCF, DataSerializerAlgorithm.XmlFxc)]
		[InlineData(DataSerializerAlgorithm.None, CommunicationMode.GRPC, DataSerializerAlgorithm.SystemBinary)]
		[InlineData(DataSerializerAlgorithm.XmlFxc, CommunicationMode.GRPC, DataSerializerAlgorithm.SystemBinary)]
		[InlineData(DataSerializerAlgorithm.Json, CommunicationMode.GRPC, DataSerializerAlgorithm.Json)]
		public void ClientAlgorithm_SuitsTheCommunicationMode(DataSerializerAlgorithm requested, CommunicationMode mode, DataSerializerAlgorithm expected)
		{
			var settings = new ClientSettings("127.0.0.1:21321", mode, requested, CompressionAlgorithm.None);

			Assert.Equal(expected, settings.DataSerializer);
		}
	}
}
