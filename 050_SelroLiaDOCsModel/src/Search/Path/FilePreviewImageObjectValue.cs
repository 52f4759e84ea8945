using System;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Значение путевого элемента <see cref="FilePreviewImagePathItem"/>: изображение страницы
    /// предварительного просмотра файла (данные изображения, которые отдаёт просмотрщик файла).
    /// Изображение получается при первом обращении к значению.
    /// </summary>
    public sealed class FilePreviewImageObjectValue : ObjectValue
    {
        private byte[] _imageData;
        private bool _loaded;

        /// <param name="file">Файл.</param>
        /// <param name="pageIndex">Номер страницы (с 1).</param>
        public FilePreviewImageObjectValue(FileObject file, int pageIndex)
        {
            File = file ?? throw new ArgumentNullException(nameof(file));
            PageIndex = pageIndex;
        }

        /// <summary>Файл.</summary>
        public FileObject File { get; }

        /// <summary>Номер страницы.</summary>
        public int PageIndex { get; }

        protected override object GetValue()
        {
            if (!_loaded)
            {
                _imageData = FilePreviewImageManager.GetImageData(File, PageIndex);
                _loaded = true;
            }

            return _imageData;
        }
    }
}
