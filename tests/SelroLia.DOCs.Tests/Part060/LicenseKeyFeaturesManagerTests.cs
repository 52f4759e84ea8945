using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Server.Licenses;
using SelroLia.DOCs.Server.Licenses.Keys;
using Xunit;

namespace SelroLia.DOCs.Tests.Part060
{
    public class LicenseKeyFeaturesManagerTests
    {
        private static FeatureInfo Feature(ProtectionKeyLicenseID id, DateTime expiration) =>
            new FeatureInfo(id, 5, expiration) { MaintenanceExpirationDate = DateTime.MaxValue };

        // A standard server key carries no administrator-set feature of its own: the set is
        // granted through the server edition, while a module missing from the key is refused.
        [Fact]
        public void AdministratorSetFallsBackToServerEdition_AndMissingModuleIsRefused()
        {
            var manager = new LicenseKeyFeaturesManager(ProtectionKeyLicenseID.hliDOCsServerStandard18,
                new List<FeatureInfo> { Feature(ProtectionKeyLicenseID.hliDOCsServerStandard18, DateTime.Now.AddDays(30)) });

            manager.ValidateLicense(new[] { LicenseId.SetAdministrator });

            Assert.ThrowsAny<ServiceDetailException>(() => manager.ValidateLicense(new[] { LicenseId.Client }));
        }

        // An expired server licence stops the key from being taken into use at all.
        [Fact]
        public void ExpiredServerLicenceIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => new LicenseKeyFeaturesManager(ProtectionKeyLicenseID.hliDOCsServerStandard18,
                new List<FeatureInfo> { Feature(ProtectionKeyLicenseID.hliDOCsServerStandard18, DateTime.Now.AddDays(-1)) }));
        }
    }
}
