/*
 * Lists ready local drives as pairs of drive letter and free space; drives that are not ready are
 * skipped.
 */
using SelroLia.DOCs.Common.Helpers;

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.DatabaseToolkit
{
    internal static class LocalVolumesHelper
    {
        /// <summary>
        /// Перечисляет локальные диски в системе.
        /// </summary>
        /// <returns>Перечисление диска/доступного пространства.</returns>
        public static IReadOnlyCollection<ServerDriveInfo> GetServerDrives()
        {
            // Only the first character of the drive name is kept. Free bytes are integer-divided
            // by 1,048,576, so 5,368,709,120 bytes gives 5120.
            return DriveInfo.GetDrives()
                .Where(drive => drive.IsReady)
                .Select(drive => new ServerDriveInfo(drive.Name[0].ToString(), System.Convert.ToInt64(drive.AvailableFreeSpace / (1024 * 1024))))
                .ToList();
        }
    }
}
