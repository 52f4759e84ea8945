using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.ShellExtension.ExternalMethodsHelper
{
    /// <summary>
    /// Структура SHFILEINFO библиотеки shell32.dll: сведения о файле, возвращаемые SHGetFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        /// <summary>
        /// Дескриптор иконки; освобождается вызывающим через DestroyIcon.
        /// </summary>
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        /// <summary>
        /// Описание (тип) файла.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>
    /// Флаги SHGetFileInfo, определяющие, какие сведения о файле вернуть.
    /// </summary>
    [Flags]
    public enum SHGFI : uint
    {
        /// <summary>Иконка (SHGFI_ICON).</summary>
        Icon = 0x000000100,
        /// <summary>Описание типа файла (SHGFI_TYPENAME).</summary>
        TypeName = 0x000000400,
        /// <summary>Малая иконка (SHGFI_SMALLICON).</summary>
        SmallIcon = 0x000000001,
        /// <summary>Использовать переданные атрибуты, не обращаясь к файлу (SHGFI_USEFILEATTRIBUTES).</summary>
        UserFileAttributes = 0x000000010,
    }

    /// <summary>
    /// Атрибуты файла, передаваемые в SHGetFileInfo.
    /// </summary>
    [Flags]
    public enum FileAttribute : uint
    {
        /// <summary>Каталог (FILE_ATTRIBUTE_DIRECTORY).</summary>
        Directory = 0x00000010,
        /// <summary>Обычный файл (FILE_ATTRIBUTE_NORMAL).</summary>
        Normal = 0x00000080,
    }
}
