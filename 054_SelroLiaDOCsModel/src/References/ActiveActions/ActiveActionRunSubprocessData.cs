/*
 * Action data for starting a subprocess: it stores the Guids of the subprocedure and of the state
 * to enter, and resolves them lazily into cached objects. EntryState is looked up through
 * Subprocedure, and setting EntryState rewrites both Guids and the subprocedure cache at once.
 * Only the Guids are persisted, as XML attributes, and only the Guids are carried over when
 * copying.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionRunSubprocessData : ActiveActionData
    {
        #region Поля

        /// <summary>
        /// These are caches for the objects behind the two Guids; they are filled on first read.
        /// </summary>
        private ProcedureReferenceObject _subprocedure;
        private StateObject _entryState;

        #endregion

        #region Конструкторы

        public ActiveActionRunSubprocessData()
        {
        }

        public ActiveActionRunSubprocessData( ServerConnection connection )
            : base( connection )
        {
        }

        protected ActiveActionRunSubprocessData( ActiveActionData data )
            : base( data )
        {
        }

        protected ActiveActionRunSubprocessData( ActiveActionRunSubprocessData data )
            : base( data )
        {
            SubprocedureGuid = data.SubprocedureGuid;
            EntryStateGuid = data.EntryStateGuid;
        }

        #endregion

        #region Свойства

        public Guid SubprocedureGuid { get; set; }

        public ProcedureReferenceObject Subprocedure
        {
            get
            {
                // A cached procedure that reports itself as no longer actual is dropped, so the
                // next step reloads it.
                if ( _subprocedure?.IsNotActual ?? false )
                    _subprocedure = null;

                if ( _subprocedure == null && SubprocedureGuid != Guid.Empty )
                {
                    // The reference is picked from the connection and the action's storage
                    // process. It is then searched by Guid, and a miss leaves null.
                    ProceduresReference proceduresReference = ProcessesReferencesStorage.GetProceduresIfSystem( Connection, ActiveAction?.StorageProcess );
                    _subprocedure = proceduresReference.Find( SubprocedureGuid );
                }

                return _subprocedure;
            }
        }

        public Guid EntryStateGuid { get; set; }

        public StateObject EntryState
        {
            get
            {
                // The state is looked up only once. A missing subprocedure or an unknown Guid
                // leaves null, and a later read then tries again.
                if ( _entryState == null && EntryStateGuid != Guid.Empty )
                    _entryState = Subprocedure?.FindState( EntryStateGuid );

                return _entryState;
            }
            set
            {
                _entryState = value;
                // Assigning null clears both Guids and the subprocedure cache, so the two
                // properties cannot point at different procedures.
                EntryStateGuid = value != null ? value.Guid : Guid.Empty;
                _subprocedure = value?.OwnerProcedure;
                SubprocedureGuid = value?.OwnerProcedure.Guid ?? Guid.Empty;
            }
        }

        #endregion

        #region Методы

        public override ActiveActionData CopyNew( EventContext context, StateObject state )
        {
            // The call binds to the constructor taking this exact type, so both Guids are copied
            // and the caches are rebuilt on first read.
            return new ActiveActionRunSubprocessData( this );
        }

        public static ActiveActionRunSubprocessData CreateFrom( ActiveActionData data )
        {
            // This converts generic action data. The new object starts with both Guids empty.
            return new ActiveActionRunSubprocessData( data );
        }

        protected override void ReadInnerAttributesXml( XmlReader reader )
        {
            SubprocedureGuid = reader.GetGuidAttribute( "SubprocedureGuid" );
            EntryStateGuid = reader.GetGuidAttribute( "EntryStateGuid" );
        }

        protected override void WriteInnerAttributesXml( XmlWriter writer )
        {
            // Empty Guids are not written.
            writer.WriteAttribute( "SubprocedureGuid", SubprocedureGuid, Guid.Empty );
            writer.WriteAttribute( "EntryStateGuid", EntryStateGuid, Guid.Empty );
        }

        #endregion
    }
}
