/*
 * Mirrors the display form of Win32 DEVMODE field by field; with sequential layout, any change of
 * order or width makes EnumDisplaySettings write into the wrong fields.
 */
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Структура DEVMODE библиотеки user32.dll (вариант для дисплея), заполняемая EnumDisplaySettings.
    /// Размер передаётся в <see cref="dmSize"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEVMODE
    {
        /// <summary>
        /// Fixed length of both inline name buffers; a different value shifts every later field.
        /// </summary>
        private const int CCHDEVICENAME = 32;
        private const int CCHFORMNAME = 32;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public int dmPositionX;
        public int dmPositionY;
        /// <summary>
        /// Position, orientation and fixed output take the native union's display members, where
        /// the printer form has paper fields.
        /// </summary>
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        /// <summary>
        /// Ширина экрана в пикселях.
        /// </summary>
        public int dmPelsWidth;
        /// <summary>
        /// Высота экрана в пикселях.
        /// </summary>
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        /// <summary>
        /// The panning fields end the public part; the driver-private bytes counted by
        /// dmDriverExtra would follow it.
        /// </summary>
        public int dmPanningWidth;
        public int dmPanningHeight;
    }
}
