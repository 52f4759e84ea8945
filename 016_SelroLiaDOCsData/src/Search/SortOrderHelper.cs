/*
 * Turns a sort order into the keyword ASC or DESC. Any other value, such as Unspecified, becomes
 * an empty string.
 */
namespace SelroLia.DOCs.Data.Search
{
    public static class SortOrderHelper
    {
        public const string AscText = "ASC";
        public const string DescText = "DESC";

        /// <summary>
        /// Extension method, so it can be called as order.GetText().
        /// </summary>
        public static string GetText(this SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case SortOrder.Descending: 
                    return DescText;

                case SortOrder.Ascending: 
                    return AscText;

                default: 
                    return string.Empty;
            }
        }
    }
}
