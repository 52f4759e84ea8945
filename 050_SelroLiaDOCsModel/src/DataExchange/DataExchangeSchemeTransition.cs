/*
 * One transition from one stage id to another, with separate Automatic and Manual flags that may
 * both be set or both clear. ToString renders ids 3 and 5 as "3 -> 5".
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeSchemeTransition
    {
        internal DataExchangeSchemeTransition()
        {
        }

        public int FromStageId { get; internal set; }

        public int ToStageId { get; internal set; }

        public bool Automatic { get; internal set; }

        public bool Manual { get; internal set; }

        public override string ToString()
        {
            return $"{FromStageId} -> {ToStageId}";
        }
    }
}
