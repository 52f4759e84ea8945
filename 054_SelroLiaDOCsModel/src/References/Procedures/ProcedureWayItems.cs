/*
 * Two ways to stand for one item on a procedure's way, both reached through IProcedureWayItem.
 * StateProcedureWayItem wraps a state it already has. UnknownProcedureWayItem keeps only a Guid
 * and its procedure. The first time any of its lookups or ToString runs, it asks the procedure for
 * a state with that Guid, then for a branch, and keeps whichever it finds.
 */
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
    internal class StateProcedureWayItem : IProcedureWayItem
    {
        public StateProcedureWayItem(StateObject state)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
        }

        public StateObject State { get; }

        /// <summary>
        /// The identity is read through the wrapped state, so it matches State.Guid.
        /// </summary>
        Guid IProcedureWayItem.Guid => State.Guid;

        StateObject IProcedureWayItem.AsState => State;
        BranchObject IProcedureWayItem.AsBranch => null;
        bool IProcedureWayItem.IsState => true;

        public override string ToString() => string.Format("State [{0}]: {1}", State.Id, State);
    }

    internal sealed class UnknownProcedureWayItem : IProcedureWayItem
    {
        private readonly Guid _guid;

        public UnknownProcedureWayItem(ProcedureReferenceObject procedure, Guid guid)
        {
            Procedure = procedure ?? throw new ArgumentNullException("procedure");
            _guid = guid;
        }

        public ProcedureReferenceObject Procedure { get; }

        Guid IProcedureWayItem.Guid => _guid;

        StateObject IProcedureWayItem.AsState
        {
            get
            {
                // The first read starts the search; later reads return the cached result.
                if(_isFind == null)
                    FindItem();

                return _state;
            }
        }

        BranchObject IProcedureWayItem.AsBranch
        {
            get
            {
                if(_isFind == null)
                    FindItem();

                return _branch;
            }
        }

        bool IProcedureWayItem.IsState
        {
            get
            {
                if(_isFind == null)
                    FindItem();

                return _state != null;
            }
        }

        private StateObject _state;
        private BranchObject _branch;
        /// <summary>
        /// Null means no search has run yet; otherwise it records whether a state or branch was
        /// found.
        /// </summary>
        private bool? _isFind;
        private void FindItem()
        {
            // The finally block marks the search as run even if a lookup throws, so a later call
            // does not search again.
            try
            {
                _state = Procedure.FindState(_guid);

                if(_state != null)
                    return;

                // A branch is looked up only when no state matched, so a Guid that matches both
                // resolves as a state.
                _branch = Procedure.FindBranch(_guid);
            }
            finally { _isFind = _state != null || _branch != null; }
        }

        public override string ToString()
        {
            if(_isFind == null)
                FindItem();

            // The "Unknown" prefix stays even when the Guid resolved; with no match the text is
            // just "Unknown".
            string result = "Unknown";

            if(_state != null)
                result += string.Format(" State [{0}]: {1}", _state.Id, _state);
            else if(_branch != null)
                result += string.Format(" Branch [{0}]: {1}", _branch.Id, _branch);

            return result;
        }
    }
}
