using System.Collections.Generic;

using SelroLia.DOCs.DatabaseObjects.Tasks;

using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
	/// <summary>
	/// A queued access-rights task may be dropped only for a task that does its work too.
	/// </summary>
	public class AccessRightsTaskReplaceTests
	{
		private static AccessRightsTask UsersReferenceTask(int referenceId, params int[] userIds)
		{
			return new AccessRightsTask(new AccessRightsTaskParams
			{
				TaskKind = AccessRightsTaskKind.RefreshUsersReference,
				ReferenceID = referenceId,
				UserIDs = new List<int>(userIds),
			}, () => { });
		}

		[Fact]
		public void UsersRefreshOfOneReferenceIsNotReplacedByAnotherReference()
		{
			var first = UsersReferenceTask(10, 1, 2);
			var other = UsersReferenceTask(20, 3);

			Assert.False(first.CanBeReplacedBy(other));
			Assert.Equal(new[] { 3 }, other.AccessRightsTaskParams.UserIDs);
		}
	}
}
