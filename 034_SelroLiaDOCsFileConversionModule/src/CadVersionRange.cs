/*
 * Holds an optional pair of version bounds as text; when both are null or empty, Initialize uses
 * other ways to find the CAD.
 */
namespace SelroLia.DOCs.FileConversionModule.SelroLiaCadBase
{
    internal class CadVersionRange
    {
        public CadVersionRange(string from, string to)
        {
            From = from;
            To = to;
        }

        public string From { get; }
        public string To { get; }

        public bool IsEmpty => string.IsNullOrEmpty(From) && string.IsNullOrEmpty(To);
    }
}
