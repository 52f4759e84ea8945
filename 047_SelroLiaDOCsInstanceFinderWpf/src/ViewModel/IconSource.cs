/*
 * Provides shared, frozen ImageSources for the window's icons. Two icons are looked up by name in
 * IconStorage. The rest are converted from GDI Icon objects through the private extension below,
 * each at 16x16 pixels. Static fields initialize once, in declaration order.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.UI.Utils;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public static class IconSource
    {
        static ImageSource GetImageSource(this Icon icon)
        {
            // Copies the whole icon area from its handle and scales the bitmap to 16x16.
            var get = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new System.Windows.Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromWidthAndHeight(16, 16));
            // Freezing makes the bitmap immutable, so these static instances can be shared across
            // threads and bindings.
            get.Freeze();
            return get;
        }

        public static readonly ImageSource RunIcon = IconStorage.GetImageSource("Run_small");

        public static readonly ImageSource StopIcon = IconStorage.GetImageSource("Stop_small");

        public static readonly ImageSource RefreshIcon = Icons.Refresh.GetImageSource();

        public static readonly ImageSource ProfilerIcon = Icons.Report.GetImageSource();

        public static readonly ImageSource SetupIcon = Icons.RunSubprocess.GetImageSource();

        public static readonly ImageSource FullBackupIcon = Icons.ViewReferenceGroups.GetImageSource();

        public static readonly ImageSource FolderOpenIcon = Icons.FolderOpen.GetImageSource();
    }
}
