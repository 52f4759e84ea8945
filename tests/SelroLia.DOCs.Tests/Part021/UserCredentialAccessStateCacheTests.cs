using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.DatabaseObjects.Gateways.AccessRightsManager;

namespace SelroLia.DOCs.Tests.Part021
{
    public class UserCredentialAccessStateCacheTests
    {
        [Fact]
        public void AGrantStoredUnderALaterCommandCountsForItsReference()
        {
            // A user's grants are kept per command and target; the reference-wide checks must look
            // at every command's grants, not only the first command's.
            var cache = new UserCredentialAccessStateCache(600, 5);
            cache.SetCredentialAccessStateValue(AccessCommandId.ObjectRead, CredentialTargetTypes.ReferenceObjects,
                new CredentialAccessStateValue(10, 1, 0, 0, 100, DateTime.Now.AddDays(1)));
            cache.SetCredentialAccessStateValue(AccessCommandId.ObjectEdit, CredentialTargetTypes.ReferenceObjects,
                new CredentialAccessStateValue(20, 2, 0, 0, 101, DateTime.Now.AddDays(1)));

            Assert.True(cache.HasCredentials(20));
            Assert.Equal(CredentialAccessState.Active, cache.GetCredentialAccessState(null, null, 20, 2));
        }
    }
}
