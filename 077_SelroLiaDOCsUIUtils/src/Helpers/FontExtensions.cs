/*
 * Converts between the model's FontStyles flags and Font class and their System.Drawing
 * counterparts. Style conversion maps the four flags Bold, Italic, Underline and Strikeout one by
 * one. Font conversion carries family, size and style, and turns point sizes into pixels.
 */
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public static class FontExtensions
    {
        /// <summary>
        /// Each flag is tested separately on top of Regular. For example, Bold|Underline gives
        /// Bold|Underline, and flags outside the four are dropped.
        /// </summary>
        public static System.Drawing.FontStyle ConvertToWindowsFontStyle(this FontStyles style)
        {
            var result = System.Drawing.FontStyle.Regular;
            if (style.HasFlag(FontStyles.Bold))
            {
                result |= System.Drawing.FontStyle.Bold;
            }
            if (style.HasFlag(FontStyles.Italic))
            {
                result |= System.Drawing.FontStyle.Italic;
            }
            if (style.HasFlag(FontStyles.Underline))
            {
                result |= System.Drawing.FontStyle.Underline;
            }
            if (style.HasFlag(FontStyles.Strikeout))
            {
                result |= System.Drawing.FontStyle.Strikeout;
            }

            return result;
        }

        public static FontStyles ConvertToCommonFontStyle(this System.Drawing.FontStyle style)
        {
            var result = FontStyles.Regular;
            if (style.HasFlag(System.Drawing.FontStyle.Bold))
            {
                result |= FontStyles.Bold;
            }
            if (style.HasFlag(System.Drawing.FontStyle.Italic))
            {
                result |= FontStyles.Italic;
            }
            if (style.HasFlag(System.Drawing.FontStyle.Underline))
            {
                result |= FontStyles.Underline;
            }
            if (style.HasFlag(System.Drawing.FontStyle.Strikeout))
            {
                result |= FontStyles.Strikeout;
            }

            return result;
        }

        /// <summary>
        /// Конвертация из собственного класса шрифта в стандартный класс шрифта.
        /// </summary>
        public static System.Drawing.Font ConvertToWindowsFont(this Font font)
        {
            if (font == null)
            {
                return null;
            };

            // The size is handed to System.Drawing as pixels, so the model's size is treated as a
            // pixel value.
            return new System.Drawing.Font(
                font.FamilyName,
                font.Size,
                font.Style.ConvertToWindowsFontStyle(),
                System.Drawing.GraphicsUnit.Pixel);
        }

        public static Font ConvertToCommonFont(this System.Drawing.Font font)
        {
            if (font == null)
            {
                return null;
            }

            // Point sizes become pixels at 96 per 72 points, and the cast truncates. For example,
            // 12 pt gives 16 and 11 pt gives 14.67, which becomes 14. A font in any other unit
            // keeps its size, also truncated.
            int size = (int)(font.Unit == System.Drawing.GraphicsUnit.Point ? 96.0 / 72.0 * font.Size : font.Size);

            return new Font(
                font.FontFamily.Name,
                size,
                font.Style.ConvertToCommonFontStyle());
        }
    }
}
