using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.WCFExtensions.Behaviors;

using Xunit;

namespace SelroLia.DOCs.Tests.Part080
{
	[DataContract]
	public sealed class StampedNode
	{
		public StampedNode(DateTime stamp)
		{
			Stamp = stamp;
		}

		[DataMember]
		public DateTime Stamp { get; protected set; }

		[DataMember]
		public StampedNode Parent { get; set; }
	}

	public class ObjectSubstituteConvertTests
	{
		// A DateTime data member whose setter is protected, which the accessor check allows, is
		// brought to the wanted kind, and a data member of the object's own type left null is no
		// obstacle.
		[Fact]
		public void ADateBehindAProtectedSetterIsConvertedBesideANullParent()
		{
			var stamp = new DateTime(2026, 12, 20, 10, 0, 0, DateTimeKind.Utc);
			var data = new StampedNode(stamp);

			var result = ObjectSubstituteConvert.Transform(data, DateTimeKind.Local);

			Assert.Equal(DateTimeKind.Local, result.Stamp.Kind);
			Assert.Equal(stamp.ToLocalTime(), result.Stamp);
			Assert.Null(result.Parent);
		}
	}
}
