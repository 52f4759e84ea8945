using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.RPC.ObjectSubstitute;

using Xunit;

namespace SelroLia.DOCs.Tests.Part059
{
	[DataContract]
	public sealed class StampedData
	{
		public StampedData(DateTime stamp)
		{
			Stamp = stamp;
		}

		[DataMember]
		public DateTime Stamp { get; protected set; }
	}

	public class ObjectSubstituteConvertTests
	{
		// A DateTime data member whose setter is protected, which the accessor check allows, is
		// still brought to the wanted kind.
		[Fact]
		public void ADateBehindAProtectedSetterIsConverted()
		{
			var data = new StampedData(new DateTime(2026, 12, 20, 10, 0, 0, DateTimeKind.Unspecified));

			var result = ObjectSubstituteConvert.Transform(data, DateTimeKind.Local);

			Assert.Equal(DateTimeKind.Local, result.Stamp.Kind);
			Assert.Equal(new DateTime(2026, 12, 20, 10, 0, 0), result.Stamp);
		}
	}
}
