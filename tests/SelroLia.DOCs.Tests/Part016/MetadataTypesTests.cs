using System;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part016
{
    public class MetadataTypesTests
    {
        [Fact]
        public void OpenedCertificateGivesItsHashBackOnlyWithItsOwnGuid()
        {
            var guid = Guid.NewGuid();
            var certificates = new CertificateSessionItemsCollection();
            certificates[guid] = new CertificateSessionItem(guid, "secret-hash", readOnly: false);

            CertificateSessionItem opened = certificates.GetCertificate(guid);
            Assert.NotEqual("secret-hash", opened.Hash);
            Assert.Equal("secret-hash", opened.Unprotect(guid.ToString()).Hash);
            Assert.Null(opened.Unprotect(Guid.NewGuid().ToString()));
            Assert.Null(certificates.GetCertificate(Guid.NewGuid()));
        }

        [Fact]
        public void CertificateExpiresAfterItsLifeTimeOnlyWhenExpirationIsChecked()
        {
            var guid = Guid.NewGuid();
            var certificates = new CertificateSessionItemsCollection();
            certificates[guid] = new CertificateSessionItem(guid, "h", readOnly: true)
            {
                OpenedUtc = DateTime.UtcNow - CertificateSessionItem.LifeTime - TimeSpan.FromMinutes(1),
            };

            Assert.True(certificates.IsCertificateOpened(guid, checkExpiration: false));
            Assert.False(certificates.IsCertificateOpened(guid, checkExpiration: true));
            Assert.True(certificates[guid].IsReadOnly());
        }

        [Theory]
        [InlineData(LinkVisibility.MasterOnly, LinkVisibility.SlaveOnly, LinkVisibility.Anywhere)]
        [InlineData(LinkVisibility.None, LinkVisibility.SlaveOnly, LinkVisibility.SlaveOnly)]
        [InlineData(LinkVisibility.MasterOnly, LinkVisibility.Anywhere, LinkVisibility.Anywhere)]
        public void StoredAndNewLinkVisibilityAreMerged(LinkVisibility newValue, LinkVisibility stored, LinkVisibility expected)
        {
            Assert.Equal(expected, LinkVisibilityCalculator.RecalcLinkVisibility(newValue, stored));
        }

        [Fact]
        public void ParameterTypeIdsFitTheCompatibilityTable()
        {
            // ParameterTypeInfo indexes a 41 x 41 table by the enum values.
            foreach (ParameterTypeId id in Enum.GetValues(typeof(ParameterTypeId)))
                Assert.InRange((int)id, 0, 40);
            Assert.Equal(ParameterTypeId.Int, ParameterTypeId.Integer);
            Assert.Equal(ParameterTypeId.UniqueIdentifier, ParameterTypeId.Guid);
        }
    }
}
