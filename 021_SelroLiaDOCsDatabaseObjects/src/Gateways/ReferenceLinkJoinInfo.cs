/*
 * Pairs two parameter groups, named link and reference, with load parameters in mutable fields.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class ReferenceLinkJoinInfo
    {
        public ParameterGroup Link;
        public ParameterGroup Reference;
        public LoadParameters LoadParameters;
    }
}
