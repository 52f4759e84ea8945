/*
 * Keys counted down from int.MaxValue: StructureTypes is 2147483647 and EndProduct is 2147483644.
 */
namespace SelroLia.DOCs.Model.Internal.DataExchange
{
    internal static class ExportSettingsKeys
    {
        public const int StructureTypes = int.MaxValue;
        public const int ProductsApplilcability = int.MaxValue - 1;
        public const int StartProduct = int.MaxValue - 2;
        public const int EndProduct = int.MaxValue - 3;
    }
}
