using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FileServer.Contract;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class MessagePackSerializerTests
    {
        // The MessagePack format (the caching file server's) carries a data contract's members,
        // with a value of a subclass of the declared type arriving as that subclass, and the error
        // data list as its own kinds of error data.
        [Fact]
        public void ContractsArriveWithTheirSubclassesAndMembers()
        {
            var created = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var sent = new FilePropertiesRequestResult
            {
                Value = new FileContainerProperties(created, created.AddHours(1), 1234, 56u) { ContentChecksum = 78u },
                Error = new RequestResultError(RequestErrorCode.StorageNotFound, new StringErrorData("Archive"), new IntegerErrorData(7)),
            };

            var bytes = DataSerializerManager.GetSegmentSerializer<FilePropertiesRequestResult>(DataSerializerAlgorithm.MessagePack)(sent);
            var received = DataSerializerManager.GetSegmentDeserializer<FilePropertiesRequestResult>(DataSerializerAlgorithm.MessagePack)(bytes);

            var properties = Assert.IsType<FileContainerProperties>(received.Value);
            Assert.Equal((created, created.AddHours(1), 1234L, 56u, 78u, DateTimeKind.Utc),
                (properties.CreationTime, properties.LastWriteTime, properties.Size, properties.Checksum, properties.ContentChecksum, properties.CreationTime.Kind));
            Assert.Equal(RequestErrorCode.StorageNotFound, received.Error.Code);
            Assert.Equal(new List<string> { "StringErrorData:Archive", "IntegerErrorData:7" },
                received.Error.Data.ConvertAll(d => d.GetType().Name + ":" + d));
        }
    }
}
