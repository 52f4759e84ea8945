/*
 * Implements the changes confirmation service by returning ExcludeControlPoints on every call,
 * without looking at the change list or the includeControlPoints flag.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Operations
{
    public class AlwaysConfirmChangesConfirmationService : CompositeWorkTimesToChildrenAdjuster.IChangesConfirmationService
    {
        public DateChangesProcessMode Confirm(List<CompositeWorkTimesToChildrenAdjuster.ChangeInfo> changes, bool includeControlPoints)
        {
            return DateChangesProcessMode.ExcludeControlPoints;
        }
    }
}
