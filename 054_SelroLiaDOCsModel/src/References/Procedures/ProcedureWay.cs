/*
 * Pairs a procedure with a start item and an end item. There are nine constructors, one for each
 * combination of GUID, state or branch at either end. A GUID end is wrapped in an
 * UnknownProcedureWayItem, which resolves against the same procedure later. A state end is wrapped
 * directly, and so is a branch end. All three members are exposed only through explicit
 * IProcedureWay implementations.
 */
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
    internal sealed class ProcedureWay : IProcedureWay
    {
        private readonly ProcedureReferenceObject _procedure;
        private readonly IProcedureWayItem _fromItem;
        private readonly IProcedureWayItem _toItem;

        /// <summary>
        /// Neither GUID is resolved here; resolution waits until an item's state, branch or kind is
        /// first read. A null procedure throws from the UnknownProcedureWayItem constructor.
        /// </summary>
        public ProcedureWay(ProcedureReferenceObject procedure, Guid fromObjectGuid, Guid toObjectGuid)
        {
            _procedure = procedure;
            _fromItem = new UnknownProcedureWayItem(procedure, fromObjectGuid);
            _toItem = new UnknownProcedureWayItem(procedure, toObjectGuid);
        }
        /// <summary>
        /// A null toState makes the StateProcedureWayItem constructor throw.
        /// </summary>
        public ProcedureWay(ProcedureReferenceObject procedure, Guid fromObjectGuid, StateObject toState)
        {
            _procedure = procedure;
            _fromItem = new UnknownProcedureWayItem(procedure, fromObjectGuid);
            _toItem = new StateProcedureWayItem(toState);
        }
        public ProcedureWay(ProcedureReferenceObject procedure, Guid fromObjectGuid, BranchObject toBranch)
        {
            _procedure = procedure;
            _fromItem = new UnknownProcedureWayItem(procedure, fromObjectGuid);
            _toItem = new BranchProcedureWayItem(toBranch);
        }

        public ProcedureWay(ProcedureReferenceObject procedure, StateObject fromState, Guid toObjectGuid)
        {
            _procedure = procedure;
            _fromItem = new StateProcedureWayItem(fromState);
            _toItem = new UnknownProcedureWayItem(procedure, toObjectGuid);
        }
        /// <summary>
        /// With both ends given as states, the procedure is stored but not checked for null here.
        /// </summary>
        public ProcedureWay(ProcedureReferenceObject procedure, StateObject fromState, StateObject toState)
        {
            _procedure = procedure;
            _fromItem = new StateProcedureWayItem(fromState);
            _toItem = new StateProcedureWayItem(toState);
        }
        public ProcedureWay(ProcedureReferenceObject procedure, StateObject fromState, BranchObject toBranch)
        {
            _procedure = procedure;
            _fromItem = new StateProcedureWayItem(fromState);
            _toItem = new BranchProcedureWayItem(toBranch);
        }

        public ProcedureWay(ProcedureReferenceObject procedure, BranchObject fromBranch, Guid toObjectGuid)
        {
            _procedure = procedure;
            _fromItem = new BranchProcedureWayItem(fromBranch);
            _toItem = new UnknownProcedureWayItem(procedure, toObjectGuid);
        }
        public ProcedureWay(ProcedureReferenceObject procedure, BranchObject fromBranch, StateObject toState)
        {
            _procedure = procedure;
            _fromItem = new BranchProcedureWayItem(fromBranch);
            _toItem = new StateProcedureWayItem(toState);
        }
        public ProcedureWay(ProcedureReferenceObject procedure, BranchObject fromBranch, BranchObject toBranch)
        {
            _procedure = procedure;
            _fromItem = new BranchProcedureWayItem(fromBranch);
            _toItem = new BranchProcedureWayItem(toBranch);
        }

        /// <summary>
        /// Explicit implementations, so these values are reachable only through an IProcedureWay
        /// reference.
        /// </summary>
        ProcedureReferenceObject IProcedureWay.Procedure => _procedure;
        IProcedureWayItem IProcedureWay.FromItem => _fromItem;
        IProcedureWayItem IProcedureWay.ToItem => _toItem;

        /// <summary>
        /// The text uses each item's own ToString, which resolves GUID ends on the way.
        /// </summary>
        public override string ToString() => string.Format("From '{0}' to '{1}'", _fromItem, _toItem);
    }
}
