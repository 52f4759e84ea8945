/*
 * Guid identifier of a parameter, ordered by its Guid value.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ParameterId : EntityId<System.Guid>, System.IComparable<ParameterId>
    {
        public ParameterId(System.Guid guid)
            : base (guid) { }

        public ParameterId(SelroLia.DOCs.Data.GuidKey guidKey)
            : base (guidKey.Guid) { }

        public int CompareTo(ParameterId other)
        {
            // A null other sorts before this instance. The cast bypasses any user-defined equality
            // operator.
            if ((object)other == null)
                return 1;
            return Value.CompareTo(other.Value);
        }
    }
}
