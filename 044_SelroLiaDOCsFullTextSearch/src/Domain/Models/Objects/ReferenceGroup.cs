/*
 * Holds a read-only collection of parameter groups, stored as passed. It may be empty but not
 * null.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ReferenceGroup
    {
        public ReferenceGroup (System.Collections.Generic.IReadOnlyCollection<SelroLia.DOCs.Data.ParameterGroup> parameterGroups)
        {
            ParameterGroups = parameterGroups ?? throw new System.ArgumentNullException (nameof (parameterGroups));
        }

        public System.Collections.Generic.IReadOnlyCollection<SelroLia.DOCs.Data.ParameterGroup> ParameterGroups { get; }
    }
}
