using System.Drawing;
using System.Drawing.Imaging;

using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Представляет класс для обработки файлов предварительного просмотра.
    /// </summary>
    public sealed class FilePreviewManager : IFilePreviewManager
    {

        #region IFilePreviewManager Members

        /// <summary>
        /// Возвращает количество страниц в растровом файле.
        /// </summary>
        /// <param name="filePath">Путь к растровому файлу.</param>
        /// <returns>Количество страниц.</returns>
        public int GetImagePageCount(string filePath)
        {
            using (Image image = Image.FromFile(filePath))
            {
                // Counts frames along the page dimension only.
                return image.GetFrameCount(FrameDimension.Page);
            }
        }

        /// <summary>
        /// Преобразует страницу в растровом изображении в массив байтов.
        /// </summary>
        /// <param name="filePath">Путь к целевому файлу.</param>
        /// <param name="pageIndex">Номер страницы.</param>
        /// <returns>Массив байтов.</returns>
        public byte[] GetPreviewImage(string filePath, int pageIndex)
        {
            using (Image image = Image.FromFile(filePath))
            {
                // Page numbers are 1-based. Values of 1 or less, and values above the page count,
                // all give the first frame.
                if (pageIndex > 1)
                {
                    int count = image.GetFrameCount(FrameDimension.Page);
                    if (pageIndex <= count)
                    {
                        // The frame index is zero-based, so page 3 selects frame 2.
                        image.SelectActiveFrame(FrameDimension.Page, pageIndex - 1);
                    }
                }

                return ImageOperations.ConvertImageToByteArray(image);
            }
        }

        /// <summary>
        /// Выполняет проверку наличия установленной программы для просмотра файлов.
        /// </summary>
		public bool IsInstalledPreviewProgram(bool isAnyCPUMode)
		{
			// Raster preview uses System.Drawing only, so no external program is needed and the
			// CPU mode is ignored.
			return true;
		}

		#endregion
    }
}
