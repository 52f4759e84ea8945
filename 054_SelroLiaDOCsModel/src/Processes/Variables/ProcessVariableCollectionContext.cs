/*
 * Records which procedure owns a set of process variables and, optionally, which procedure and
 * state supply their context, keeping each as a GUID plus a display name for XML serialization. It
 * also holds a parent process ID and an ordered list of process GUIDs that use the variables, and
 * most changes to that list happen under a per-instance lock. Equality and hashing look only at
 * the three IDs, so names, parent and usage list never affect ==. Clone and SetFromSource copy
 * every field into a separate list, so a copy shares no usage state with its source.
 */
namespace SelroLia.DOCs.Model.Processes.Variables
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using Resources;
    using References.Procedures;

    [Serializable]
    public class ProcessVariableCollectionContext
    {
        /// <summary>
        /// Each instance gets its own lock object from this initializer, including instances built
        /// by the private copy constructor or by deserialization.
        /// </summary>
        private readonly object _processUsingSync = new object();

        /// <summary>
        /// Stays null until something reads ProcessUsingList or assigns it, and SetFromSource keeps
        /// that null-versus-empty difference when copying.
        /// </summary>
        private List<Guid> _processUsingList;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; every ID starts as Guid.Empty here.
        /// </summary>
        public ProcessVariableCollectionContext()
        {
        }

        public ProcessVariableCollectionContext(ProcedureReferenceObject ownerProcedure, ProcedureReferenceObject contextProcedure = null, StateObject contextState = null)
        {
            if( ownerProcedure == null ) {
                throw new ArgumentNullException("ownerProcedure");
            }

            bool isContextProcedureNull = contextProcedure == null;
            bool isContextStateNull = contextState == null;

            // The context procedure and the context state must be given together or both left out.
            // For example, passing a procedure with a null state throws.
            if( ( isContextProcedureNull && !isContextStateNull ) || ( !isContextProcedureNull && isContextStateNull ) ) {
                throw new InvalidOperationException();
            }

            if( contextProcedure != null ) {
                ContextProcedureID = contextProcedure.Guid;
                ContextProcedureName = contextProcedure.ToString();
            }

            if( contextState != null ) {
                ContextStateID = contextState.Guid;
                ContextStateName = contextState.ToString();
            }

            OwnerProcedureID = ownerProcedure.Guid;
            OwnerProcedureName = ownerProcedure.ToString();
        }

        private ProcessVariableCollectionContext(ProcessVariableCollectionContext source)
        {
            SetFromSource(source);
        }

        [XmlAttribute]
        public Guid OwnerProcedureID
        {
            get; set;
        }

        [XmlAttribute]
        public string OwnerProcedureName
        {
            get; set;
        }

        [XmlAttribute]
        public Guid ContextProcedureID
        {
            get; set;
        }

        [XmlAttribute]
        public string ContextProcedureName
        {
            get; set;
        }

        [XmlAttribute]
        public Guid ContextStateID
        {
            get; set;
        }

        [XmlAttribute]
        public string ContextStateName
        {
            get; set;
        }

        [XmlAttribute]
        public Guid ParentProcessID
        {
            get; set;
        }

        /// <summary>
        /// Has no XmlAttribute, so it serializes as an element. The getter returns a copy, and
        /// reading it creates an empty backing list. The setter drops duplicate GUIDs, and null
        /// resets the backing list to null.
        /// </summary>
        public Guid[] ProcessUsing
        { 
            get { return ProcessUsingList.ToArray(); }

            set

            {
                lock( _processUsingSync ) {
                    _processUsingList = value == null ? null : new List<Guid>(value.Distinct());
                }
            }
        }

        [XmlIgnore]
        internal List<Guid> ProcessUsingList
        {
            // Creates the list on first read, so callers never get null, but the setter stores
            // whatever it is given without removing duplicates or locking.
            get { return _processUsingList ?? ( _processUsingList = new List<Guid>() ); }
            set { _processUsingList = value; }
        }

        internal bool IsRecursive
        {
            // Without a context, ContextProcedureID is Guid.Empty, so this is false unless
            // OwnerProcedureID is also empty.
            get { return OwnerProcedureID == ContextProcedureID; }
        }

        internal void AddProcessUsing(Guid processGuid)
        {
            lock( _processUsingSync ) {
                List<Guid> processUsingList = ProcessUsingList;

                // Empty GUIDs and GUIDs already in the list are ignored, and new ones go at the
                // end.
                if( processGuid == Guid.Empty || processUsingList.Contains(processGuid) ) {
                    return;
                }

                processUsingList.Add(processGuid);
            }
        }

        /// <summary>
        /// Puts the other collection's usage chain in front of this one, then puts processGuid at
        /// the very front. For example, own list [C], other context list [A,B] and processGuid P
        /// give [P,A,B,C]. No duplicates are removed here.
        /// </summary>
        internal void SetParentProcessUsing(Guid processGuid, ProcessVariableCollection variables)
        {
            lock( _processUsingSync ) {
                List<Guid> processUsingList = ProcessUsingList;

                if( variables.Context != null ) {
                    processUsingList.InsertRange(0, variables.Context.ProcessUsingList);
                }

                processUsingList.Insert(0, processGuid);
            }
        }

        internal void SetFromSource(ProcessVariableCollectionContext source)
        {
            OwnerProcedureID = source.OwnerProcedureID;
            ContextProcedureID = source.ContextProcedureID;
            ContextStateID = source.ContextStateID;

            OwnerProcedureName = source.OwnerProcedureName;
            ContextProcedureName = source.ContextProcedureName;
            ContextStateName = source.ContextStateName;

            ParentProcessID = source.ParentProcessID;

            // Copies into a new list so changes to a clone never reach the source.
            ProcessUsingList = source._processUsingList == null ? null : new List<Guid>(source._processUsingList);
        }

        public void SetOwnerProcedure(ProcedureReferenceObject procedure)
        {
            if( procedure == null ) {
                throw new ArgumentNullException("procedure");
            }

            Guid newGuid = procedure.Guid;

            // Returning early keeps the stored name when the GUID is unchanged. The context
            // setters below have no such check and always refresh the name.
            if( OwnerProcedureID == newGuid ) {
                return;
            }

            OwnerProcedureID = newGuid;
            OwnerProcedureName = procedure.ToString();
        }

        public void SetContextProcedure(ProcedureReferenceObject procedure)
        {
            if( procedure == null ) {
                throw new ArgumentNullException("procedure");
            }

            ContextProcedureID = procedure.Guid;
            ContextProcedureName = procedure.ToString();
        }

        public void SetContextState(StateObject state)
        {
            if( state == null ) {
                throw new ArgumentNullException("state");
            }

            ContextStateID = state.Guid;
            ContextStateName = state.ToString();
        }

        public override bool Equals(object obj)
        {
            ProcessVariableCollectionContext context = obj as ProcessVariableCollectionContext;

            // Names, ParentProcessID and ProcessUsing are ignored, so two contexts with different
            // usage lists can still be equal.
            return
                (object)context != null &&
                context.ContextProcedureID == ContextProcedureID &&
                context.OwnerProcedureID == OwnerProcedureID &&
                context.ContextStateID == ContextStateID;
        }

        public override int GetHashCode()
        {
            // Combines the same three IDs that Equals compares, so equal contexts always hash the
            // same.
            return ( ( OwnerProcedureID.GetHashCode() * 397 ) ^ ContextProcedureID.GetHashCode() ) * 397 ^ ContextStateID.GetHashCode();
        }

        public override string ToString()
        {
            // The bracketed part appears only when a context procedure is set. For example, owner
            // "A", context "B" and state "S" give the resource text followed by "A" (["B"].["S"]).
            return string.Format(Resources.Strings.Texts.ProcedureVariablesText + " \"{0}\"{1}", OwnerProcedureName, ContextProcedureID != Guid.Empty ? string.Format(" ([\"{0}\"].[\"{1}\"])", ContextProcedureName ?? string.Empty, ContextStateName ?? string.Empty) : string.Empty);
        }

        internal ProcessVariableCollectionContext Clone()
        {
            return new ProcessVariableCollectionContext(this);
        }

        public string GetVisualization()
        {
            string visualizationString = string.Format("OwnerProcedure: {0}", OwnerProcedureID);

            if( ContextProcedureID != Guid.Empty ) {
                visualizationString += string.Format(" CtxP: {0} CtxSt: {1}", ContextProcedureID, ContextStateID);
            }

            if( ParentProcessID != Guid.Empty ) {
                visualizationString += string.Format(" Parent: {0}", ParentProcessID);
            }

            // Reading ProcessUsingList here creates an empty list if none exists yet.
            if( ProcessUsingList.Count > 0 ) {
                visualizationString += " ProcessUsing: " + string.Join("; ", ProcessUsingList);
            }

            return visualizationString;
        }

        public static bool operator ==(ProcessVariableCollectionContext left, ProcessVariableCollectionContext right)
        {
            // Casting to object avoids calling this operator again when checking for null.
            bool isLeftNull = (object)left == null;
            bool isRightNull = (object)right == null;

            return isLeftNull && isRightNull || !isLeftNull && !isRightNull && left.Equals(right);
        }

        public static bool operator !=(ProcessVariableCollectionContext left, ProcessVariableCollectionContext right)
        {
            return !( left == right );
        }
    }
}
