using SelroLia.DOCs.WCFExtensions.DataSerializers;

using Xunit;

namespace SelroLia.DOCs.Tests.Part080
{
	public class XmlItem
	{
		public string Name { get; set; }
	}

	public class XmlDataSerializerTests
	{
		// An object held in an object-typed variable is copied as its own type.
		[Fact]
		public void DeepClone_ThroughAnObjectTypedParameter_CopiesTheRuntimeType()
		{
			object item = new XmlItem { Name = "bolt" };

			object copy = XmlDataSerializer.DeepClone(item);

			Assert.NotSame(item, copy);
			Assert.Equal("bolt", Assert.IsType<XmlItem>(copy).Name);
		}
	}
}
