using System;

using SelroLia.DOCs.Common;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// The rights editor lists commands by AccessCommandType.GetCommands, while the access checks
	/// file each command under AccessCommandId.GetAccessType; the two must agree, or a right
	/// granted in the editor is stored under another access type than the one checked.
	/// </summary>
	public class AccessCommandTypesTests
	{
		[Theory]
		[InlineData(AccessCommandType.Object)]
		[InlineData(AccessCommandType.Reference)]
		[InlineData(AccessCommandType.System)]
		[InlineData(AccessCommandType.Link)]
		public void EveryListedCommand_IsCheckedUnderItsOwnAccessType(AccessCommandType type)
		{
			var commands = type.GetCommands();

			Assert.NotEmpty(commands);
			foreach (var command in commands)
				Assert.Equal((AccessTypeID)(int)type, command.GetAccessType());
		}

		[Fact]
		public void ObjectCommand_OnALink_IsCheckedAsLinkedObjects_OtherKindsIgnoreTheLink()
		{
			Assert.Equal(AccessTypeID.LinkedObjects, AccessCommandId.DeleteObjectPhysically.GetAccessType(5));
			Assert.Equal(AccessTypeID.Reference, AccessCommandId.ReferenceVisible.GetAccessType(5));
		}

		[Fact]
		public void CommandWithoutAccessType_IsRefused()
		{
			Assert.Throws<NotSupportedException>(() => AccessCommandId.Any.GetAccessType());
		}
	}
}
