/*
 * Contract for a license-key source: Initialize must succeed first, then the other members report
 * key id, seat counts, key details and dates, or reject licenses.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.Connections.HaspInfo
{
    internal interface IHaspInfo
    {
        ulong KeyId { get; }

        bool Initialize(long userDefinedKeyId);

        int GetLicenseCount(HASPLicenseID haspLicenseId);

        LicenseKeyInfo GetLicenseKeyInfo();

        long GetEvalutionTicks();

        void ValidateLicense(IEnumerable<SelroLia.DOCs.Data.LicenseId> licenseIds);
    }
}
