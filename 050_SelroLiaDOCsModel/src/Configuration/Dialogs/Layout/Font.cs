/*
 * A font as a family name, an integer pixel size and a set of style flags, with a text form used
 * for storage: ToString writes "Family; Npx" and adds "; style=..." when any flag is set, and
 * TryParse reads that form back, also accepting point sizes.
 */
using System;
using System.Globalization;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class Font
    {
        private Font()
        {
        }

        public Font(string fontFamilyName, int fontSize)
        {
            FamilyName = fontFamilyName;
            Size = fontSize;
        }

        public Font(string fontFamilyName, int fontSize, FontStyles fontStyle) : this(fontFamilyName, fontSize)
        {
            Style = fontStyle;
        }

        public string FamilyName { get; set; }

        public int Size { get; set; }

        public FontStyles Style { get; set; }

        public bool Bold => (Style & FontStyles.Bold) == FontStyles.Bold;

        public bool Underline => (Style & FontStyles.Underline) == FontStyles.Underline;

        public bool Strikeout => (Style & FontStyles.Strikeout) == FontStyles.Strikeout;

        public bool Italic => (Style & FontStyles.Italic) == FontStyles.Italic;

        public override string ToString()
        {
            if (Style == 0)
                return String.Format("{0}; {1}px", FamilyName, Size);

            return String.Format("{0}; {1}px; style={2}", FamilyName, Size, Style);
        }

        public static bool TryParse(string value, out Font font)
        {
            font = null;

            if (String.IsNullOrEmpty(value))
                return false;

            var tokens = value.Split(new string[] { "; " }, StringSplitOptions.None);

            if (tokens.Length < 2)
                return false;

            // From here on font is non-null, so a later false return still leaves a partly filled
            // instance in the out parameter.
            font = new Font();
            font.FamilyName = tokens[0];

            // The size token needs a number plus two unit letters; those letters are dropped
            // whatever they are, and only "pt" triggers conversion.
            if (tokens[1].Length < 3)
                return false;

            // Both '.' and ',' become the current culture's decimal separator, so "10.5px" and
            // "10,5px" parse alike.
            var strSize = tokens[1].Substring(0, tokens[1].Length - 2).Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            if (!double.TryParse(strSize, out double size))
                return false;

            // Points become pixels at 96/72: "9pt" gives 12, and "11pt" gives 14.67, which the int
            // cast truncates to 14.
            if (tokens[1].EndsWith("pt"))
                size *= 96.0 / 72;

            font.Size = (int)size;

            for (int i = 2; i < tokens.Length; i++)
            {
                if (tokens[i].StartsWith("style="))
                {
                    if (!Enum.TryParse<FontStyles>(tokens[i].Substring(6), out var fontStyle))
                        return false;

                    font.Style = fontStyle;
                }
            }

            return true;
        }
    }
}
