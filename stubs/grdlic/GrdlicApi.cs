// Stand-in for the Guardant licensing API (grdlic): a licence-key device that is not present
// here. Every login and licence query reports that no licence is found; nothing ever passes.
namespace grdlic
{
    public enum Status
    {
        Success = 0,
        LicenseNotFound = 4,
        NotLoggedIn = 7,
    }

    /// <summary>Vendor codes that open the vendor's licences.</summary>
    public sealed class VendorCodes
    {
        public VendorCodes(uint publicCode, uint privateReadCode, uint privateWriteCode)
        {
            PublicCode = publicCode;
            PrivateReadCode = privateReadCode;
            PrivateWriteCode = privateWriteCode;
        }

        public uint PublicCode { get; }
        public uint PrivateReadCode { get; }
        public uint PrivateWriteCode { get; }
    }

    /// <summary>A licence feature; its login always fails.</summary>
    public sealed class Feature
    {
        public Feature(uint featureId)
        {
            FeatureId = featureId;
        }

        public uint FeatureId { get; }

        public Status Login(VendorCodes vendorCodes, string loginRequest) => Status.LicenseNotFound;

        public Status GetInfo(out string info)
        {
            info = null;
            return Status.NotLoggedIn;
        }

        public Status Logout() => Status.NotLoggedIn;
    }

    public static class GrdlicApi
    {
        public static Status GrdGetLicenseInfo(string request, VendorCodes vendorCodes, out string licenseInfo)
        {
            licenseInfo = null;
            return Status.LicenseNotFound;
        }
    }
}
