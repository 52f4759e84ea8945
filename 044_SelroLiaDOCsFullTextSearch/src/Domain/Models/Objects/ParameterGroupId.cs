/*
 * Guid identifier of a parameter group; the GuidKey overload unwraps the key's Guid.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ParameterGroupId : EntityId<System.Guid>
    {
        public ParameterGroupId(System.Guid guid)
            : base (guid) { }

        public ParameterGroupId(SelroLia.DOCs.Data.GuidKey guidKey) : base (guidKey.Guid) { }
    }
}
