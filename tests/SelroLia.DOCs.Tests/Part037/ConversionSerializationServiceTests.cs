using System;
using SelroLia.DOCs.FileConversionShared.Serializers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using Xunit;

namespace SelroLia.DOCs.Tests.Part037
{
    public class ConversionSerializationServiceTests
    {
        // The service reads the worker's output line by line: only tagged lines are responses,
        // and a tagged line that is not JSON is an error, not an empty response.
        [Fact]
        public void OnlyTaggedJsonLinesAreWorkerResponses()
        {
            var line = "  " + ConversionSerializationService.Serialize(new WorkerResponse { IsSuccess = true, Message = "ok" });

            Assert.Equal("ok", ConversionSerializationService.Deserialize<WorkerResponse>(line).Message);
            Assert.False(ConversionSerializationService.IsValidWorkerResponse("Could not load signature __FCS_RESPONSE__{}"));
            Assert.Throws<InvalidOperationException>(() => ConversionSerializationService.Deserialize<WorkerResponse>("{\"IsSuccess\":true}"));
            var notJson = Assert.Throws<InvalidOperationException>(() => ConversionSerializationService.Deserialize<WorkerResponse>("__FCS_RESPONSE__" + new string('x', 600)));
            Assert.Contains("non-JSON", notJson.Message);
            Assert.True(notJson.Message.Length < 600);
        }
    }
}
