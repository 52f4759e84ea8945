using SelroLia.DOCs.Common;
using SelroLia.DOCs.Server.Profiler;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public class QueryInfoTests
    {
        // A query that sets a login's password is kept out of the profiling data; a column whose
        // name only starts with the keyword is not.
        [Fact]
        public void PasswordFollowedBySpaceAndEqualsIsSecret()
        {
            Assert.True(QueryInfo.IsQuerySecret("ALTER LOGIN docs WITH PASSWORD = 'secret'", DatabaseServerType.SqlServer));
            Assert.False(QueryInfo.IsQuerySecret("SELECT PasswordHash FROM dbo.Users", DatabaseServerType.SqlServer));
        }
    }
}
