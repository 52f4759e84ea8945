using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.FilePreview.Provider
{
    /// <summary>
    /// Asks the NVIDIA Optimus driver of a hybrid-graphics machine to run this program on the
    /// discrete graphics card (CAD previews draw in 3D). A managed program cannot export the
    /// <c>NvOptimusEnablement</c> symbol the driver looks for; loading the driver's API library at
    /// start does the same. Where the library is absent (no NVIDIA driver, not Windows) nothing is done.
    /// </summary>
    internal sealed class NvOptimusEnablementExporter
    {
        public NvOptimusEnablementExporter()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;

            LoadLibrary(Environment.Is64BitProcess ? "nvapi64.dll" : "nvapi.dll");
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);
    }
}
