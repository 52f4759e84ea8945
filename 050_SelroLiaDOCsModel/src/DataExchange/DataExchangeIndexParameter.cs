/*
 * Immutable index entry pairing a parameter id with a CheckDefaultValue flag, created inside the
 * assembly. ToString prints the id only, so id 12 gives "12".
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeIndexParameter
    {
        internal DataExchangeIndexParameter(int id, bool checkDefaultValue)
        {
            Id = id;
            CheckDefaultValue = checkDefaultValue;
        }

        public int Id { get; }

        public bool CheckDefaultValue { get; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
