// Stand-in for the Aladdin/Sentinel HASP .NET API (Aladdin.HASP): a licence-key device that is
// not present here. Every login and query reports that no key is attached; nothing ever passes.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        ContainerNotFound = 7,
        InvalidHandle = 9,
    }

    [System.Flags]
    public enum FeatureOptions
    {
        Default = 0,
        NotLocal = 0x4000,
        NotRemote = 0x8000,
        IgnoreTS = 0x0010,
    }

    public enum HaspFileId
    {
        Main = 0xfff0,
        License = 0xfff2,
    }

    /// <summary>Feature to log in to: a feature id, or a legacy program number, with options.</summary>
    public struct HaspFeature
    {
        private const int ProgNumFeatureType = unchecked((int)0xffff0000);

        private HaspFeature(int feature)
        {
            Feature = feature;
            Options = FeatureOptions.Default;
        }

        public int Feature { get; }

        public FeatureOptions Options { get; private set; }

        public static HaspFeature ProgNumDefault => FromProgNum(0);

        public static HaspFeature FromProgNum(int programNumber) => new HaspFeature(ProgNumFeatureType | programNumber);

        public static HaspFeature FromFeature(int feature) => new HaspFeature(feature);

        public void SetOptions(FeatureOptions add, FeatureOptions remove)
        {
            Options = (Options | add) & ~remove;
        }
    }

    /// <summary>A session to a key. Logins always fail: no key is present.</summary>
    public class Hasp
    {
        private readonly HaspFeature _feature;

        public Hasp(HaspFeature feature)
        {
            _feature = feature;
        }

        public HaspStatus Login(string vendorCode) => HaspStatus.ContainerNotFound;

        public HaspStatus Login(string vendorCode, string scope) => HaspStatus.ContainerNotFound;

        public HaspStatus Logout() => HaspStatus.InvalidHandle;

        public HaspFile GetFile(HaspFileId fileId) => new HaspFile(fileId);

        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            info = null;
            return HaspStatus.InvalidHandle;
        }

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            info = null;
            return HaspStatus.ContainerNotFound;
        }
    }

    /// <summary>Memory file of a key; without a session nothing can be read.</summary>
    public class HaspFile
    {
        internal HaspFile(HaspFileId fileId)
        {
            FileId = fileId;
        }

        public HaspFileId FileId { get; }

        public int FilePos { get; set; }

        public HaspStatus Read(byte[] buffer, int offset, int length) => HaspStatus.InvalidHandle;
    }
}
