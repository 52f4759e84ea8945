/*
 * Reports whether a filter's term tree holds any reference-object term whose value is a
 * FormulaMacro, walking nested groups depth-first from the filter's root group and stopping at the
 * first match.
 */
namespace SelroLia.DOCs.Model.Search.Helpers
{
    using SelroLia.DOCs.Model.Macros;

    public static class FilterFormulaDetector
    {
        public static bool ContainsFormula(Filter filter)
        {
            return ContainsFormula(filter.Terms);
        }

        private static bool ContainsFormula(TermGroupItem termGroupItem)
        {
            if (termGroupItem.AsReferenceObjectTerm is { } referenceObjectTerm)
            {
                // An item is tried as a term first; only non-terms are searched as groups, and any
                // other kind of item counts as formula-free.
                return referenceObjectTerm.Value is FormulaMacro;
            }

            if (termGroupItem.AsGroup is { } group)
            {
                foreach (var groupItem in group)
                {
                    if (ContainsFormula(groupItem))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
