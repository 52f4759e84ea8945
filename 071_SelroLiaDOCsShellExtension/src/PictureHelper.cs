using System.Collections.Generic;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Detects SVG and ICO data by leading byte signatures; order in the format list decides which
    /// match wins.
    /// </summary>
    public static class PictureHelper
    {
        /// <summary>
        /// Последовательность байт, соответствующая значению '&lt;svg' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _svg_small = new List<byte> { 0x3c, 0x73, 0x76, 0x67 };

        /// <summary>
        /// Последовательность байт, соответствующая значению '&lt;SVG' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _svg_capital = new List<byte> { 0x3c, 0x53, 0x56, 0x47 };

        /// <summary>
        /// Последовательность байт, соответствующая значению '&lt;?xml' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _svg_xml_small = new List<byte> { 0x3c, 0x3f, 0x78, 0x6D, 0x6c };

        /// <summary>
        /// Последовательность байт, соответствующая значению '&lt;?XML' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _svg_xml_capital = new List<byte> { 0x3c, 0x3f, 0x58, 0x4D, 0x4c };

        /// <summary>
        /// Последовательность байт, соответствующая значению '&lt;!--' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _svg_with_comment = new List<byte> { 0x3c, 0x21, 0x2d, 0x2d };

        /// <summary>
        /// Последовательность байт, соответствующая значению '\0\0\01\0' в строковом представлении.
        /// </summary>
        private static readonly List<byte> _ico = new List<byte> { 0x00, 0x00, 0x01, 0x00 };

        /// <summary>
        /// Массив массивов формата-расширение файла
        /// </summary>
        private static readonly List<(List<byte> format, string extension)> _iconFormats = new List<(List<byte> format, string extension)>
        {
            (_svg_small, "svg"),
            (_svg_capital, "svg"),
            (_svg_xml_small, "svg"),
            (_svg_xml_capital, "svg"),
            (_svg_with_comment, "svg"),
            (_ico, "ico")
        };

        /// <summary>
        /// Массивы форматов файлов, встречающихся в документах с XML-документом формата SVG
        /// </summary>
        /// <remarks>
        /// Практика показывает, что часть файлов не содержит XML-документ, о чем свидетельствует интроспекция файла. Однако,
        /// такие файлы без XML-документа открываются в браузерах также, как и файлы с XML-документом, возможно использование
        /// файлового смещения при отсутствии XML-тегов до начала декларации одного из форматов.
        /// </remarks>
        private static readonly List<List<byte>> _specificWithXmlTagsSvgFormats = new List<List<byte>> { _svg_xml_small, _svg_xml_capital, _svg_with_comment };

        /// <summary>
        /// Получает значение, указывающее, является ли <see cref="byte"/>[] изображением их типизированного семейства
        /// </summary>
        /// <param name="array">Массив байт, проверяемый на тип</param>
        /// <returns>true, если byte[] является изображением типизированного семейства. В противном случае — false.</returns>
        public static bool IsIcon(byte[] array) => GetExtension(array) != null;

        /// <summary>
        /// Получает расширение переданного массива <see cref="byte"/>[]
        /// </summary>
        /// <param name="array">Массив байт, получаемый от частичной инстроспекции</param>
        /// <returns>Возвращает <see cref="string"/>, где значение является расширением без '.'. Возвращает null, если <see cref="byte"/>[] не удалось определить</returns>
        private static string GetExtension(byte[] array)
        {
            foreach (var item in _iconFormats)
            {
                // Every signature is checked at offset 0, so leading whitespace or a byte order
                // mark hides an SVG.
                if (IsIcon(array, item.format))
                {
                    // An XML declaration or comment alone does not prove SVG, so an svg tag must
                    // follow within the scan window.
                    if (_specificWithXmlTagsSvgFormats.Contains(item.format))
                    {
                        //устанавливаем начальное смещение отступом поиска сначала массива
                        var idx = item.format.Count;
                        //устанавливаем максимальное смещение как 1024 - примерный размер квадрированного массива с дефолтной иконкой. 
                        var totalIterations = 1024;
                        do
                        {
                            // Both lowercase and uppercase svg tags are accepted; mixed case such
                            // as "<Svg" is not.
                            if (IsIcon(array, _svg_small, idx) || IsIcon(array, _svg_capital, idx))
                            {
                                return item.extension;
                            }
                            idx++;
                        } while (idx < totalIterations && idx < array.Length - 1);
                        //маловероятное состояние возвращаемого значения, возможно при каких то уродливых xml и прочих ужасах
                        return null;
                    }
                    else
                    {
                        return item.extension;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Получает значение, указывающее, является ли <see cref="byte"/>[] изображением их типизированного семейства
        /// </summary>
        /// <param name="array">Массив байт, проверяемый на тип</param>
        /// <param name="comparer">Массив байт, проверяемый на тип</param>
        /// <param name="offset">Необязательное: Смещение, с которого начинается проверка</param>
        /// <returns>true, если byte[] является изображением типизированного семейства. В противном случае — false.</returns>
        private static bool IsIcon(this byte[] array, List<byte> comparer, int offset = 0)
        {
            var idx = offset;
            foreach (var item in comparer)
            {
                // A signature running past the end of the array fails instead of throwing, so
                // short or empty arrays are simply not icons.
                if (idx > array.Length - 1 || array[idx] != item)
                {
                    return false;
                }
                idx++;
            }
            return true;
        }
    }
}
