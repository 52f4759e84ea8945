using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;

using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
	/// <summary>
	/// Conditions of server event handlers, as stored: the value list of IsOneOf/IsNotOneOf is an
	/// XML "Values" element.
	/// </summary>
	public class ServerEventHandlerConditionTests
	{
		[Fact]
		public void IsNotOneOfAnEmptyValueListMatchesAnyValue()
		{
			var condition = new ServerEventHandlerCondition
			{
				Condition = (int)ComparisonOperatorType.IsNotOneOf,
				Value = "<Values />",
			};

			Assert.True(condition.IsMatch(new ParameterInfo(ParameterTypeId.Int), 5));
		}
	}
}
