using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Server;
using SelroLia.DOCs.Server.Licenses;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public class LicenseManagerTests
    {
        // No protection key is present: a session's configuration licences are refused as busy,
        // and nothing is handed out.
        [Fact]
        public void AcquireWithoutKeyIsRefusedAsBusy()
        {
            var fault = Assert.Throws<ServiceDetailException>(() => LicenseManager.Acquire(1, 1, new[] { LicenseId.Client, LicenseId.Editing }));
            Assert.Contains(nameof(FaultType.LicenseIsBusy), fault.Type);
            Assert.Empty(LicenseManager.GetAvailableProductLicenses());
        }

        // A refresh token the server never issued gives no new tokens.
        [Fact]
        public void UnknownRefreshTokenIsRefused()
        {
            var fault = Assert.Throws<ServiceDetailException>(() => SessionManager.RefreshAuthToken("not-issued", "client", null));
            Assert.Contains(nameof(FaultType.AccessDenied), fault.Type);
        }
    }
}
