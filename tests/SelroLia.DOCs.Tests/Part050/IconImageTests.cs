using System.Runtime.InteropServices;
using SelroLia.DOCs.Model;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Icons held as raster bytes, as they are off Windows, where no System.Drawing icon is built.
    public class IconImageTests
    {
        // A raster icon made from bytes off Windows serializes to those bytes, and so does its
        // clone. (On Windows the bytes are decoded into an icon instead, so there is nothing to
        // check.)
        [Fact]
        public void ARasterIconFromBytesSerializesToTheSameBytesAndClones()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;

            var bytes = new byte[] { 0, 0, 1, 0, 1, 0, 16, 16, 0, 0, 1, 0, 32, 0 };
            var icon = new IconImage(bytes);

            Assert.Equal(bytes, icon.Serialize());
            Assert.Equal(bytes, ((IconImage)icon.Clone()).Serialize());
        }
    }
}
