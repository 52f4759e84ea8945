using System;
using System.Globalization;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Inner or outer spacing of a layout element in pixels, one value a side. Its text form is
    /// "left, top, right, bottom", the form ItemDescription writes and reads back with the ", "
    /// separator.
    /// </summary>
    public class Padding : IEquatable<Padding>
    {
        public Padding(int all)
            : this(all, all, all, all)
        {
        }

        public Padding(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        /// <summary>
        /// The common value when all four sides are equal, otherwise -1.
        /// </summary>
        public int All => Left == Top && Top == Right && Right == Bottom ? Left : -1;

        public override string ToString()
        {
            return ToString(", ");
        }

        public string ToString(string separator)
        {
            return String.Join(separator ?? ", ",
                Left.ToString(CultureInfo.InvariantCulture),
                Top.ToString(CultureInfo.InvariantCulture),
                Right.ToString(CultureInfo.InvariantCulture),
                Bottom.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads "left, top, right, bottom" split by <paramref name="separator"/>; a single number
        /// sets all four sides. Anything else gives false and a null result.
        /// </summary>
        public static bool TryParse(string value, out Padding result, string separator = ", ")
        {
            result = null;

            if (String.IsNullOrWhiteSpace(value))
                return false;

            var tokens = value.Split(new[] { String.IsNullOrEmpty(separator) ? "," : separator }, StringSplitOptions.None);

            var sides = new int[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                if (!Int32.TryParse(tokens[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out sides[i]))
                    return false;
            }

            switch (sides.Length)
            {
                case 1:
                    result = new Padding(sides[0]);
                    return true;
                case 4:
                    result = new Padding(sides[0], sides[1], sides[2], sides[3]);
                    return true;
                default:
                    return false;
            }
        }

        public bool Equals(Padding other)
        {
            return other is not null && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        }

        public override bool Equals(object obj) => Equals(obj as Padding);

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Left * 397 ^ Top) * 397 ^ Right) * 397 ^ Bottom;
            }
        }
    }
}
