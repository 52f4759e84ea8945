/*
 * Holds an immutable color as hue, saturation and value, and converts it to and from 8-bit RGB
 * triples. Every instance, including those from the Add methods, goes through the constructor, so
 * offsets wrap the hue and clamp the other two parts instead of failing. ToRgb and FromRgb use the
 * six-sector hexcone model, with hue in degrees and saturation and value in 0..1.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures
{
    public readonly struct HsvColor
    {
        public readonly double H;
        public readonly double S;
        public readonly double V;

        public HsvColor(double h, double s, double v)
        {
            // Wraps hue into [0,360) for negative input too: -30 % 360 is -30, plus 360 is 330, %
            // 360 stays 330, and 370 gives 10. A NaN hue stays NaN.
            H = ((h % 360) + 360) % 360;
            S = Math.Max(0.0, Math.Min(1.0, s));
            V = Math.Max(0.0, Math.Min(1.0, v));
        }

        public HsvColor AddH(double hOffset) => new HsvColor(H + hOffset, S, V);
        public HsvColor AddS(double sOffset)
        {
            var s = S + sOffset;
            return new HsvColor(H, s, V);
        }

        public HsvColor AddV(double vOffset)
        {
            var v = V + vOffset;
            return new HsvColor(H, S, v);
        }

        public (byte, byte, byte) ToRgb()
        {
            double r, g, b;
            // Zero saturation is a gray, so every channel equals V and hue is ignored.
            if (S <= 0.0)
            {
                r = V;
                g = V;
                b = V;

                return (ToByteValue(r), ToByteValue(g), ToByteValue(b));
            }

            var hh = H;
            // Covers a NaN or infinite hue, which the constructor passes through unchanged.
            if (double.IsNaN(hh) || double.IsInfinity(hh) || hh >= 360.0)
            {
                hh = 0.0;
            }

            hh /= 60.0;
            // i picks one of six 60-degree sectors and ff is the position inside it. For example,
            // H=90 gives hh=1.5, i=1 and ff=0.5, so with S=V=1 we get p=0, q=0.5 and t=0.5, and
            // case 1 yields (127,255,0).
            var i = (long)hh;
            var ff = hh - i;
            var p = V * (1.0 - S);
            var q = V * (1.0 - (S * ff));
            var t = V * (1.0 - (S * (1.0 - ff)));

            switch (i)
            {
                case 0:
                    r = V;
                    g = t;
                    b = p;
                    break;

                case 1:
                    r = q;
                    g = V;
                    b = p;
                    break;

                case 2:
                    r = p;
                    g = V;
                    b = t;
                    break;

                case 3:
                    r = p;
                    g = q;
                    b = V;
                    break;

                case 4:
                    r = t;
                    g = p;
                    b = V;
                    break;

                // Only sector 5 (300 to 360 degrees) reaches here, since hh stays below 6.
                default:
                    r = V;
                    g = p;
                    b = q;
                    break;
            }

            return (ToByteValue(r), ToByteValue(g), ToByteValue(b));
        }

        private static byte ToByteValue(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return 0;

            // Truncates rather than rounds, so 0.5 becomes 127, then clamps to 0..255.
            var intValue = (int)(value * 255);
            if (intValue > 255)
                return 255;
            if (intValue < 0)
                return 0;

            return (byte)intValue;
        }

        public static HsvColor FromRgb(byte rb, byte gb, byte bb)
        {
            var r = FromByteValue(rb);
            var g = FromByteValue(gb);
            var b = FromByteValue(bb);
            var min = Math.Min(r, Math.Min(g, b));
            var max = Math.Max(r, Math.Max(g, b));

            var v = max;
            var delta = max - min;
            if (delta < double.Epsilon)
            {
                return new HsvColor(0, 0, v);
            }

            double s, h;

            if (max > 0.0)
            {
                s = delta / max;
            }
            else
            {
                return new HsvColor(double.NaN, 0, v);
            }

            // Hue is offset by the dominant channel: red near sector 0, green near 2, blue near 4.
            // For example, (255,0,128) gives about -0.502, times 60 is -30.1, plus 360 is about
            // 329.9.
            if (r >= max)
                h = (g - b) / delta;
            else if (g >= max)
                h = 2.0 + (b - r) / delta;
            else
                h = 4.0 + (r - g) / delta;

            h *= 60.0;
            if (h < 0.0)
                h += 360.0;

            return new HsvColor(h, s, v);
        }

        private static double FromByteValue(byte value) => value / 255.0;
    }
}
