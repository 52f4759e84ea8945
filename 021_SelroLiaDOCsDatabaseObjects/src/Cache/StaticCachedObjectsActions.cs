/*
 * Adapts a type that exposes public static notification methods to the ICachedObjectsActions
 * contract by reflection, so static cache managers can be registered as handlers. Initialize
 * stores the type and builds four delegates. Each delegate looks up a public static method named
 * like the matching override and invokes it with a null target. The overrides only forward to
 * these delegates. The lookup runs on every call, not at construction, so a missing or overloaded
 * method surfaces only when that notification is raised.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public class StaticCachedObjectsActions : CachedObjectsActions
    {
        /// <summary>
        /// The type whose public static methods receive the notifications. It is set only through
        /// Initialize.
        /// </summary>
        public Type StaticActionsType { get; private set; }

        // ReSharper disable InconsistentNaming
        internal Action<DatabaseGateway, int, int> ReferenceObjectCreatedImpl { get; private set; }

        internal Action<DatabaseGateway, int, IEnumerable<int>> ReferenceObjectsCreatedImpl { get; private set; }

        internal Action<DatabaseGateway, int, int> ReferenceObjectDeletedImpl { get; private set; }

        internal Action<DatabaseGateway, int, IEnumerable<int>> ReferenceObjectsDeletedImpl { get; private set; }
        // ReSharper restore InconsistentNaming

        public StaticCachedObjectsActions( Type staticActionsType )
        {
            Initialize( staticActionsType );
        }

        internal void Initialize( Type staticActionsType )
        {
            // A null type throws before any delegate is assigned.
            StaticActionsType = staticActionsType ?? throw new ArgumentNullException( nameof(staticActionsType) );

            // GetMethod returns null when the type has no public static method of this name, and
            // the following Invoke then throws. Any exception thrown by the target method comes
            // back wrapped in TargetInvocationException.
            ReferenceObjectCreatedImpl = ( database, referenceId, objectId ) =>
                StaticActionsType.GetMethod( nameof(ReferenceObjectAddedOrUpdated), BindingFlags.Public | BindingFlags.Static )
                                 .Invoke( null, new object[] { database, referenceId, objectId } );

            // The batch delegates pass the objectIds sequence through as a single argument, so the
            // target method must take IEnumerable<int> in its third parameter.
            ReferenceObjectsCreatedImpl = ( database, referenceId, objectIds ) =>
                StaticActionsType.GetMethod( nameof(ReferenceObjectsAddedOrUpdated), BindingFlags.Public | BindingFlags.Static )
                                 .Invoke( null, new object[] { database, referenceId, objectIds } );

            ReferenceObjectDeletedImpl = ( database, referenceId, objectId ) =>
                StaticActionsType.GetMethod( nameof(ReferenceObjectDeleted), BindingFlags.Public | BindingFlags.Static )
                                 .Invoke( null, new object[] { database, referenceId, objectId } );

            ReferenceObjectsDeletedImpl = ( database, referenceId, objectIds ) =>
                StaticActionsType.GetMethod( nameof(ReferenceObjectsDeleted), BindingFlags.Public | BindingFlags.Static )
                                 .Invoke( null, new object[] { database, referenceId, objectIds } );
        }

        /// <summary>
        /// The null-conditional call makes the notification a no-op if the delegate is unset. The
        /// constructor always sets all four delegates.
        /// </summary>
        public override void ReferenceObjectAddedOrUpdated( DatabaseGateway database, int referenceId, int objectId )
            => ReferenceObjectCreatedImpl?.Invoke( database, referenceId, objectId );

        public override void ReferenceObjectsAddedOrUpdated( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds )
            => ReferenceObjectsCreatedImpl?.Invoke( database, referenceId, objectIds );

        public override void ReferenceObjectDeleted( DatabaseGateway database, int referenceId, int objectId )
            => ReferenceObjectDeletedImpl?.Invoke( database, referenceId, objectId );

        public override void ReferenceObjectsDeleted( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds )
            => ReferenceObjectsDeletedImpl?.Invoke( database, referenceId, objectIds );
    }
}
