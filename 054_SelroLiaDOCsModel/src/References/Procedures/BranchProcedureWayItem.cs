using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
    /// <summary>
    /// Path item for a known branch. A null branch is rejected, so Guid and AsBranch never return
    /// null.
    /// </summary>
    internal class BranchProcedureWayItem : IProcedureWayItem
    {
        public BranchProcedureWayItem(BranchObject branch)
        {
            Branch = branch ?? throw new ArgumentNullException(nameof(branch));
        }

        public BranchObject Branch { get; }

        Guid IProcedureWayItem.Guid => Branch.Guid;

        StateObject IProcedureWayItem.AsState => null;
        BranchObject IProcedureWayItem.AsBranch => Branch;
        bool IProcedureWayItem.IsState => false;

        public override string ToString() => string.Format("Branch [{0}]: {1}", Branch.Id, Branch);
    }
}
