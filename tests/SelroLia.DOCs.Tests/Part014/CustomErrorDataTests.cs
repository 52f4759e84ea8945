using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Errors;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// A fault detail of the import (the file's product version) travels in the error reply and the
	/// client reads it back by its type.
	/// </summary>
	public class CustomErrorDataTests
	{
		[Fact]
		public void ImportFaultDetail_ReachesTheClient_AndOtherTypesReadNothing()
		{
			var detail = new ImportFaultDetail { FileFormatProductVersion = "17.1.0.0" };
			var error = new ServiceError("File", CustomErrorData.Create(detail));

			byte[] reply = DataSerializerManager.GetDefaultCustomSerializer<ServiceError>()(error);
			var received = DataSerializerManager.GetDefaultCustomDeserializer<ServiceError>()(reply);

			var data = Assert.IsType<CustomErrorData>(received.Error);
			Assert.Equal("17.1.0.0", data.Get<ImportFaultDetail>().FileFormatProductVersion);
			Assert.Null(data.Get<ExportFaultDetail>());
		}
	}
}
