/*
 * Per-object quantities and processed flags, one slot per version. Every quantity starts at
 * double.MinValue, which means no quantity recorded.
 */
using System.Linq;

namespace SelroLia.Reporting.Bom.Versions
{
    public class VersionInfo
    {
        public VersionInfo(int count)
        {
            Quantity = Enumerable.Repeat(double.MinValue, count).ToArray();
            Processed = new bool[count];
        }

        public double[] Quantity { get; }
        public bool[] Processed { get; }
    }
}
