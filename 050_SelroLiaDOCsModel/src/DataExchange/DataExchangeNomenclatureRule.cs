/*
 * Immutable pair of a reference parameter id and a nomenclature parameter id, created inside the
 * assembly. ToString joins them with a space, so 3 and 8 give "3 8".
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeNomenclatureRule
    {
        internal DataExchangeNomenclatureRule(int referenceParameterId, int nomenclatureParameterId)
        {
            ReferenceParameterId = referenceParameterId;
            NomenclatureParameterId = nomenclatureParameterId;
        }

		public int ReferenceParameterId { get; }

		public int NomenclatureParameterId { get; }

        public override string ToString()
        {
            return string.Format("{0} {1}", ReferenceParameterId, NomenclatureParameterId);
        }
    }
}
