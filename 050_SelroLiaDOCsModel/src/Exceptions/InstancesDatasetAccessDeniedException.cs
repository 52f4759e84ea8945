/*
 * Internal sealed model exception that hands the caller's message unchanged to ModelException and
 * adds no fields or fault type.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model.Exceptions
{
    [System.Serializable]
    internal sealed class InstancesDatasetAccessDeniedException : ModelException
    {
        public InstancesDatasetAccessDeniedException(string message)
            : base(message)
        {

        }
    }
}
