/*
 * Looks up and creates process assignment objects in an assignment reference, and queues their
 * cancellation. Each query resolves the reference through
 * ProcessesReferencesStorage.GetAssignmentsIfSystem, then reads the status parameter and one
 * relation group from its parameter group. It builds a Filter from an optional class term chosen
 * by GetFilterClass, a relation term and an optional status term from ExecutingStatuses, then
 * casts the Find results to the requested type. The non-generic overloads fix that type to
 * ProcessAssignmentReferenceObject. The asynchronous cancel methods feed action guids into one
 * shared static queue, whose CancelTasks callback reruns the executing-only action queries and
 * cancels what they return.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using System.Linq;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Assignment.Extensions
{
    public static class AssignmentManager
    {
        /// <summary>
        /// Status values that every executing-only filter in this class matches with IsOneOf. The
        /// array is public and its elements can be changed, so editing its contents changes what
        /// every query here treats as executing.
        /// </summary>
        public static readonly int[] ExecutingStatuses = new int[] { 0, 1, 5 };

        /// <summary>
        /// Creates a new, unsaved assignment of the class mapped to TAssignment and stamps it with
        /// the context's system parameters. It throws if no class maps to TAssignment or if the
        /// created object is not a TAssignment.
        /// </summary>
        internal static TAssignment Create<TAssignment>( StateContextData data ) where TAssignment : ProcessAssignmentReferenceObject
        {
            try
            {
                AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( data );

                // A null class means the reference holds nothing for TAssignment, so the method
                // stops before CreateReferenceObject is called with a null type.
                AssignmentType type = AssignmentReferenceHelper.GetClass<TAssignment>( references );
                if ( type == null )
                    throw new InvalidOperationException( string.Format( DOCs.Resources.Strings.Messages.ClassObjectNotFoundError, typeof( TAssignment ).FullName ) );

                // The 'as' cast turns an object of the wrong class into null, which the next check
                // reports as a creation error instead of an invalid cast.
                TAssignment result = references.CreateReferenceObject( type ) as TAssignment;
                if ( result == null )
                    throw new InvalidOperationException( DOCs.Resources.Strings.Messages.ObjectNotCreatedError );

                // This runs only after both checks pass, so system parameters are set on a valid
                // TAssignment.
                result.SetSystemParameters( data );

                return result;
            }
            catch ( Exception ex )
            {
                // On a system connection the exception is offered to
                // EventsManager.Exceptions.Throw, and a true result makes the method return null
                // instead of throwing. Callers on system connections must therefore handle a null
                // result.
                if ( data.Connection.IsSystem && EventsManager.Exceptions.Throw( data, ex, false ) )
                    return null;

                // A bare throw rethrows with the original stack trace. This is the path for
                // non-system connections and for exceptions that the events manager does not
                // absorb.
                throw;
            }
        }

        /// <summary>
        /// Returns the class to restrict a filter to, or null when no class is found or the class
        /// is the base ProcessAssignment type. With null, callers add no class term, so asking for
        /// the base type matches assignments of every class without an inheritance test.
        /// </summary>
        private static AssignmentType GetFilterClass<TAssignment>( AssignmentReference reference ) where TAssignment : ProcessAssignmentReferenceObject
        {
            AssignmentType type = AssignmentReferenceHelper.GetClass<TAssignment>( reference );

            if ( type != null && type.Guid != AssignmentTypes.Keys.ProcessAssignment )
                return type;

            return null;
        }

        /// <summary>
        /// Finds one assignment by guid. A missing object or one that is not a TAssignment yields
        /// null, and exceptions are handled as in Create.
        /// </summary>
        internal static TAssignment Get<TAssignment>( EventContextData data, Guid assignmentGuid ) where TAssignment : ProcessAssignmentReferenceObject
        {
            try
            {
                AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( data );

                return references.Find( assignmentGuid ) as TAssignment;
            }
            catch ( Exception ex )
            {
                if ( data.Connection.IsSystem && EventsManager.Exceptions.Throw( data, ex, false ) )
                    return null;

                throw;
            }
        }

        internal static ProcessAssignmentReferenceObject Get( EventContextData data, Guid assignmentGuid )
        {
            return Get<ProcessAssignmentReferenceObject>( data, assignmentGuid );
        }

        /// <summary>
        /// Returns the assignments related to the given process, optionally only those whose status
        /// is in ExecutingStatuses. For example, with onlyExecutingTasks true and TAssignment set
        /// to a derived class, the filter gets three terms (class, process relation and status),
        /// and Find results of other types are dropped by OfType.
        /// </summary>
        public static List<TAssignment> GetProcessTasks<TAssignment>( ServerConnection connection, Guid processGuid, bool onlyExecutingTasks = false ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            // An empty process guid returns an empty list without a query, so the relation term is
            // never built with Guid.Empty.
            if ( processGuid == Guid.Empty )
                return new List<TAssignment>();

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            // Relation terms are placed on the ObjectId of the relation's slave group and passed
            // the relation group, so the match is on the linked process object's id.
            ParameterGroup processParameterGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.Process );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Процедура
                filter.Terms.AddTerm( processParameterGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.Equal, processGuid, processParameterGroup );

                // Статус
                if ( onlyExecutingTasks )
                    filter.Terms.AddTerm( statusParameter,
                        ComparisonOperator.IsOneOf, ExecutingStatuses );

                // The Filter is disposed when the using block ends. ToList runs the enumeration
                // first, so the returned list does not depend on the filter.
                return references.Find( filter ).OfType<TAssignment>().ToList();
            }
        }

        public static List<ProcessAssignmentReferenceObject> GetProcessTasks( ServerConnection connection,
            Guid processGuid, bool onlyExecutingTasks = false )
        {
            return GetProcessTasks<ProcessAssignmentReferenceObject>( connection, processGuid, onlyExecutingTasks );
        }

        /// <summary>
        /// Cancels only the process's assignments in ExecutingStatuses. DescriptionFormatType.Text
        /// and null are passed through to CancelInternal unchanged.
        /// </summary>
        internal static void CancelProcessTasks( ServerConnection connection, Guid processGuid )
        {
            ProcessAssignmentReferenceObject.CancelInternal( GetProcessTasks( connection, processGuid, true ), DescriptionFormatType.Text, null );
        }

        /// <summary>
        /// Returns one executing assignment linked to the given active action, or null. Unlike the
        /// process queries, the status term is always added here.
        /// </summary>
        public static TAssignment GetActiveActionTask<TAssignment>( ServerConnection connection,
            Guid processGuid, Guid activeActionGuid ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            // An empty action guid returns null without a query, so callers cannot tell this apart
            // from no match.
            if ( activeActionGuid == Guid.Empty )
                return null;

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup activeActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ActiveAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Статус
                filter.Terms.AddTerm( statusParameter,
                    ComparisonOperator.IsOneOf, ExecutingStatuses );

                // Активное действие
                filter.Terms.AddTerm( activeActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.Equal, activeActionGuid, activeActionGroup );

                // Find is passed 1 as its second argument, and FirstOrDefault gives null when
                // nothing matches or the first result is not a TAssignment.
                return references.Find( filter, 1 ).OfType<TAssignment>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Takes the connection, process guid and active action guid from the action context, so a
        /// context whose ActiveActionGuid is empty yields null.
        /// </summary>
        public static ProcessAssignmentReferenceObject GetActiveActionTask( ProcessActionContextData data )
        {
            return GetActiveActionTask<ProcessAssignmentReferenceObject>( data.Connection, data.ProcessGuid, data.ActiveActionGuid );
        }

        public static ProcessAssignmentReferenceObject GetActiveActionTask( ServerConnection connection, Guid processGuid, Guid activeActionGuid )
        {
            return GetActiveActionTask<ProcessAssignmentReferenceObject>(connection, processGuid, activeActionGuid);
        }

        /// <summary>
        /// List form of GetActiveActionTask. It has the same terms, always filters by status, and
        /// returns an empty list instead of null for an empty action guid.
        /// </summary>
        public static List<TAssignment> GetActiveActionTasks<TAssignment>( ServerConnection connection,
            Guid processGuid, Guid activeActionGuid ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            if ( activeActionGuid == Guid.Empty )
                return new List<TAssignment>();

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup activeActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ActiveAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Статус
                filter.Terms.AddTerm( statusParameter,
                    ComparisonOperator.IsOneOf, ExecutingStatuses );

                // Активное действие
                filter.Terms.AddTerm( activeActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.Equal, activeActionGuid, activeActionGroup );

                return references.Find( filter ).OfType<TAssignment>().ToList();
            }
        }

        public static List<ProcessAssignmentReferenceObject> GetActiveActionTasks( ServerConnection connection,
            Guid processGuid, Guid activeActionGuid )
        {
            return GetActiveActionTasks<ProcessAssignmentReferenceObject>( connection, processGuid, activeActionGuid );
        }

        /// <summary>
        /// Returns executing assignments linked to any of the given active actions. No process guid
        /// is taken, so Guid.Empty is passed when the reference is resolved.
        /// </summary>
        public static List<TAssignment> GetActiveActionTasks<TAssignment>( ServerConnection connection,
            IEnumerable<Guid> activeActionGuids ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            // A null sequence or any empty guid in it throws, unlike
            // CancelProcessActionTasksAsync, which drops empty entries. The sequence is enumerated
            // by this check, by the emptiness check and again by the filter, so a lazily built
            // sequence runs more than once.
            if ( activeActionGuids == null || activeActionGuids.Any( g => g == Guid.Empty ) )
                throw new ArgumentException( nameof( activeActionGuids ) );

            // An empty sequence returns an empty list without a query, so IsOneOf is never given
            // zero values.
            if ( !activeActionGuids.Any() )
                return new List<TAssignment>();

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, Guid.Empty );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup activeActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ActiveAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Статус
                filter.Terms.AddTerm( statusParameter,
                    ComparisonOperator.IsOneOf, ExecutingStatuses );

                // Активное действие
                filter.Terms.AddTerm( activeActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.IsOneOf, activeActionGuids, activeActionGroup );

                return references.Find( filter ).OfType<TAssignment>().ToList();
            }
        }

        public static List<ProcessAssignmentReferenceObject> GetActiveActionTasks( ServerConnection connection,
            IEnumerable<Guid> activeActionGuids )
        {
            return GetActiveActionTasks<ProcessAssignmentReferenceObject>( connection, activeActionGuids );
        }

        /// <summary>
        /// Returns one assignment linked to the given process action, or null. The status term is
        /// added only when onlyExecutingTasks is true, so by default finished assignments can be
        /// returned.
        /// </summary>
        public static TAssignment GetProcessActionTask<TAssignment>( ServerConnection connection, Guid processGuid,
            Guid processActionGuid, bool onlyExecutingTasks = false ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            if ( processActionGuid == Guid.Empty )
                return null;

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup processActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ProcessAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Процедурное действие
                filter.Terms.AddTerm( processActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.Equal, processActionGuid, processActionGroup );

                // Статус
                if ( onlyExecutingTasks )
                    filter.Terms.AddTerm( statusParameter,
                        ComparisonOperator.IsOneOf, ExecutingStatuses );

                // Find is passed 1, and the first result that is a TAssignment is returned, or
                // null.
                return references.Find( filter, 1 ).OfType<TAssignment>().FirstOrDefault();
            }
        }

        public static ProcessAssignmentReferenceObject GetProcessActionTask( ServerConnection connection,
            Guid processGuid, Guid processActionGuid, bool onlyExecutingTasks = false )
        {
            return GetProcessActionTask<ProcessAssignmentReferenceObject>( connection, processGuid, processActionGuid, onlyExecutingTasks );
        }

        /// <summary>
        /// List form of GetProcessActionTask, with the same terms. An empty action guid returns an
        /// empty list without a query.
        /// </summary>
        public static List<TAssignment> GetProcessActionTasks<TAssignment>( ServerConnection connection, Guid processGuid,
            Guid processActionGuid, bool onlyExecutingTasks = false ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            if ( processActionGuid == Guid.Empty )
                return new List<TAssignment>();

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup processActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ProcessAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Процедурное действие
                filter.Terms.AddTerm( processActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.Equal, processActionGuid, processActionGroup );

                // Статус
                if ( onlyExecutingTasks )
                    filter.Terms.AddTerm( statusParameter,
                        ComparisonOperator.IsOneOf, ExecutingStatuses );

                return references.Find( filter ).OfType<TAssignment>().ToList();
            }
        }

        /// <summary>
        /// Passes default, which is Guid.Empty, as the process guid, so the reference is resolved
        /// without a process. The queue's single-guid path uses this overload.
        /// </summary>
        public static List<ProcessAssignmentReferenceObject> GetProcessActionTasks( ServerConnection connection,
            Guid processActionGuid, bool onlyExecutingTasks = false )
        {
            return GetProcessActionTasks( connection, default, processActionGuid, onlyExecutingTasks );
        }

        public static List<ProcessAssignmentReferenceObject> GetProcessActionTasks( ServerConnection connection,
            Guid processGuid, Guid processActionGuid, bool onlyExecutingTasks = false )
        {
            return GetProcessActionTasks<ProcessAssignmentReferenceObject>( connection, processGuid, processActionGuid, onlyExecutingTasks );
        }

        /// <summary>
        /// Multi-action form of GetProcessActionTasks. It applies the same validation as the
        /// active-action list query, so a null sequence or an empty guid throws and an empty
        /// sequence returns an empty list.
        /// </summary>
        public static List<TAssignment> GetProcessActionTasks<TAssignment>( ServerConnection connection, Guid processGuid, 
            IEnumerable<Guid> processActionGuids, bool onlyExecutingTasks = false ) where TAssignment : ProcessAssignmentReferenceObject
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            if ( processActionGuids == null || processActionGuids.Any( g => g == Guid.Empty ) )
                throw new ArgumentException( nameof( processActionGuids ) );

            if ( !processActionGuids.Any() )
                return new List<TAssignment>();

            AssignmentReference references = ProcessesReferencesStorage.GetAssignmentsIfSystem( connection, processGuid );

            ParameterGroup assignmentClass = references.ParameterGroup;

            ParameterInfo statusParameter = assignmentClass.OneToOneParameters.Find( AssignmentReferenceObject.FieldKeys.Status );
            ParameterGroup processActionGroup = assignmentClass.GetRelations().Find( ProcessAssignmentReferenceObject.RelationKeys.ProcessAction );
            AssignmentType type = GetFilterClass<TAssignment>( references );

            using ( Filter filter = new Filter( assignmentClass.ReferenceInfo ) )
            {
                if ( type != null )
                    filter.Terms.AddTerm( assignmentClass[ SystemParameterType.Class ],
                        ComparisonOperator.IsInheritFrom, type );

                // Процедурное действие
                filter.Terms.AddTerm( processActionGroup.SlaveGroup[ SystemParameterType.ObjectId ],
                    ComparisonOperator.IsOneOf, processActionGuids, processActionGroup );

                // Статус
                if ( onlyExecutingTasks )
                    filter.Terms.AddTerm( statusParameter,
                        ComparisonOperator.IsOneOf, ExecutingStatuses );

                return references.Find( filter ).OfType<TAssignment>().ToList();
            }
        }

        /// <summary>
        /// Passes Guid.Empty as the process guid. The queue's multi-guid path reaches this overload
        /// with an IReadOnlyList packet and onlyExecutingTasks set to true.
        /// </summary>
        public static List<ProcessAssignmentReferenceObject> GetProcessActionTasks( ServerConnection connection, 
            IEnumerable<Guid> processActionGuids, bool onlyExecutingTasks = false )
        {
            return GetProcessActionTasks( connection, default, processActionGuids, onlyExecutingTasks );
        }

        public static List<ProcessAssignmentReferenceObject> GetProcessActionTasks( ServerConnection connection, 
            Guid processGuid, IEnumerable<Guid> processActionGuids, bool onlyExecutingTasks = false )
        {
            return GetProcessActionTasks<ProcessAssignmentReferenceObject>( connection, processGuid, processActionGuids, onlyExecutingTasks );
        }

        /// <summary>
        /// One static queue shared by every caller in the process. The constructor passes 1000 as
        /// delay and 100 as packetSize to CancelTasksQueue, and that base class decides when
        /// CancelTasks is called.
        /// </summary>
        private static readonly CancelAssignmentsQueue _cancelQueue = new CancelAssignmentsQueue( 1000, 100 );

        /// <summary>
        /// Queues cancellation of one action's executing assignments and returns without waiting.
        /// Any query or cancel failure therefore occurs later, inside CancelTasks, and does not
        /// reach this caller.
        /// </summary>
        internal static void CancelProcessActionTasksAsync( ServerConnection connection, Guid processActionGuid )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            // An empty guid is ignored here, while the synchronous list queries reject it.
            if ( processActionGuid == Guid.Empty )
                return;

            _cancelQueue.AddAction( connection, processActionGuid );
        }

        /// <summary>
        /// Queues several actions at once. Empty guids are dropped rather than rejected, but a null
        /// sequence still throws.
        /// </summary>
        internal static void CancelProcessActionTasksAsync( ServerConnection connection, IEnumerable<Guid> processActionGuids )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof( connection ) );

            if ( processActionGuids == null )
                throw new ArgumentException( nameof( processActionGuids ) );

            // Empty entries are copied out into a new read-only list. For example, {A, Empty, B}
            // becomes {A, B}, and {Empty} becomes an empty list that the next check returns on.
            if ( processActionGuids.Any( g => g == Guid.Empty ) )
            {
                List<Guid> fList = new List<Guid>();
                fList.AddRange( processActionGuids.Where( g => g != Guid.Empty ) );
                processActionGuids = fList.AsReadOnly();
            }

            // Returning here keeps an empty sequence out of the queue.
            if ( !processActionGuids.Any() )
                return;

            _cancelQueue.AddAction( connection, processActionGuids );
        }

        /// <summary>
        /// Connects the generic queue to this class's queries: each packet of action guids is
        /// resolved to executing assignments, which are then cancelled.
        /// </summary>
        private sealed class CancelAssignmentsQueue : CancelTasksQueue<ServerConnection>
        {
            public CancelAssignmentsQueue( int delay = 10, int packetSize = 100 ) : base( delay, packetSize )
            {
            }

            /// <summary>
            /// A packet of one guid uses the Equal query and a larger packet uses the IsOneOf
            /// query. In both cases onlyExecutingTasks is true and no process guid is given, so a
            /// 100-guid packet becomes one filtered Find followed by one CancelInternal call.
            /// </summary>
            protected override void CancelTasks( ServerConnection connection, IReadOnlyList<Guid> guidsPacket )
            {
                ProcessAssignmentReferenceObject.CancelInternal( guidsPacket.Count == 1
                    ? GetProcessActionTasks( connection, guidsPacket[0], true )
                    : GetProcessActionTasks( connection, guidsPacket, true ), DescriptionFormatType.Text, null
                );
            }
        }
    }
}
