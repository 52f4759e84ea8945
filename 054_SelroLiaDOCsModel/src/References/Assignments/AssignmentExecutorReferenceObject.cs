/*
 * Defines the executor rows of an assignment: a class tree with one known executor class, a
 * reference whose factory loads the row fields and the executor relation, and the row object
 * itself. The row object guards every edit. CanChangeParameter and CanChangeLink allow a change
 * only on a system connection, for the author of a draft assignment, or under the status rules.
 * OnBeginingChanges also requires the owning assignment to be in edit mode. A status change stamps
 * the accept or complete date through a short-lived permission held in _changeDateAccess. Every
 * parameter change is then passed on to the owning assignment.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
    /// <summary>
    /// Class object for executor rows; its Classes view is narrowed to the executor class tree.
    /// </summary>
    public class AssignmentExecutorsType : Classes.ClassObject
    {
        internal AssignmentExecutorsType( AssignmentExecutorsTypes owner )
            : base( owner )
        {
        }

        public new AssignmentExecutorsTypes Classes
        {
            get
            {
                return (AssignmentExecutorsTypes)base.Classes;
            }
        }

        /// <summary>
        /// Asks IsInherit about the class keyed by Keys.AssignmentExecutor.
        /// </summary>
        public bool IsAssignmentExecutor
        {
            get
            {
                return IsInherit( AssignmentExecutorsTypes.Keys.AssignmentExecutor );
            }
        }
    }

    /// <summary>
    /// Class tree for executor rows; CreateClassObject returns an AssignmentExecutorsType for every
    /// guid it is given.
    /// </summary>
    public class AssignmentExecutorsTypes : Classes.SpecialClassTree<AssignmentExecutorsType>
    {
        public class Keys
        {
            public static readonly Guid AssignmentExecutor = new Guid( "{d08681b4-ac58-457b-9332-b78f2c7ada8f}" );
        }

        internal AssignmentExecutorsTypes( ParameterGroup group )
            : base( group )
        {
        }

        /// <summary>
        /// Looks up the executor class by its fixed key through Find.
        /// </summary>
        public AssignmentExecutorsType AssignmentExecutor
        {
            get
            {
                return Find( Keys.AssignmentExecutor );
            }
        }

        protected override AssignmentExecutorsType CreateClassObject( Guid classGuid )
        {
            return new AssignmentExecutorsType( this );
        }
    }

    public class AssignmentExecutorsReference : References.SpecialReference<AssignmentExecutorReferenceObject>
    {
        /// <summary>
        /// Runs the base validation first. When it passes, creation is refused with an
        /// ArgumentException unless the connection is a system one or the link's master object is
        /// itself newly added.
        /// </summary>
        protected override bool ValidateNewReferenceObject( ReferenceObject prototype, ReferenceObject parentObject, Classes.ClassObject classObject, bool throwOnError, bool? parentObjectExists = null )
        {
            var result = base.ValidateNewReferenceObject( prototype, parentObject, classObject, throwOnError, parentObjectExists );
            if( result && !Connection.IsSystem && !LinkInfo.MasterObject.IsAdded )
                throw new ArgumentException( string.Format( DOCs.Resources.Strings.Messages.CreateObjectsOfTypeDeniedError, classObject.Name ), nameof( classObject ) );

            return result;
        }

        public class Factory : SpecialReferenceFactory<AssignmentExecutorsReference, AssignmentExecutorsTypes>
        {
            /// <summary>
            /// Declares what is loaded with each executor row: the five fields read by the typed
            /// properties below and the Executor relation.
            /// </summary>
            public override void LoadRequiredParameters( LoadSettings settings, bool oneToOneLink )
            {
                settings.AddParameters( new Guid[] { AssignmentExecutorReferenceObject.FieldKeys.Name, AssignmentExecutorReferenceObject.FieldKeys.Status, AssignmentExecutorReferenceObject.FieldKeys.PercentComplete, AssignmentExecutorReferenceObject.FieldKeys.AcceptDate, AssignmentExecutorReferenceObject.FieldKeys.CompleteDate } );
                settings.AddRelation( AssignmentExecutorReferenceObject.RelationKeys.Executor );
            }

            internal Factory()
            {
            }

            public override AssignmentExecutorsReference CreateReference( ParameterGroup masterGroup )
            {
                return new AssignmentExecutorsReference( masterGroup );
            }

            public override AssignmentExecutorsTypes CreateClassTree( ParameterGroup masterGroup )
            {
                return new AssignmentExecutorsTypes( masterGroup );
            }
        }

        private AssignmentExecutorsReference( ParameterGroup masterGroup )
            : base( masterGroup )
        {
        }

        public new AssignmentExecutorsTypes Classes
        {
            get
            {
                return (AssignmentExecutorsTypes)base.Classes;
            }
        }

        /// <summary>
        /// Returns null for any class object that is not an AssignmentExecutorsType, so only
        /// classes from the executor tree yield row objects.
        /// </summary>
        protected override AssignmentExecutorReferenceObject CreateReferenceObjectForClass( Classes.ClassObject classObject )
        {
            if( !( classObject is AssignmentExecutorsType ) )
                return null;

            return new AssignmentExecutorReferenceObject( this );
        }
    }

    public class AssignmentExecutorReferenceObject : SpecialReferenceObject<AssignmentExecutorsReference>
    {
        public new class FieldKeys
        {
            public static readonly Guid Name = new Guid( "{3162049C-8927-4A5D-B938-6D70724FBF66}" );
            public static readonly Guid Status = new Guid( "{9995e51d-bc01-42a7-b7ee-669a27d1c512}" );
            public static readonly Guid AcceptDate = new Guid( "{4EAA8F23-A714-4FD6-94F4-5D960D3914C7}" );
            public static readonly Guid CompleteDate = new Guid( "{1D638830-34BF-422E-A73B-91050B9EECC2}" );
            public static readonly Guid PercentComplete = new Guid( "{8B0AD9E7-D469-4C97-9A59-3E27150CAC74}" );
        }

        public new class RelationKeys
        {
            public static readonly Guid Executor = new Guid( "{6F7BBFAE-461D-4DF2-ABFB-86FF70C3312B}" );
        }

        /// <summary>
        /// Captured once from Connection.IsSystem at construction; when true it bypasses the name,
        /// date and executor link checks and the non-system status rules.
        /// </summary>
        private readonly bool _isEvreTro;
        /// <summary>
        /// Non-null only inside the status handling of OnParameterChanged, where it holds the exact
        /// timestamp the date fields may be set to.
        /// </summary>
        private DateTime? _changeDateAccess;

        internal AssignmentExecutorReferenceObject( AssignmentExecutorsReference reference )
            : base( reference )
        {
            _isEvreTro = reference.Connection.IsSystem;
        }

        public new AssignmentExecutorsType Class
        {
            get
            {
                return (AssignmentExecutorsType)base.Class;
            }
        }

        public StringParameter Name
        {
            get
            {
                return (StringParameter)this[FieldKeys.Name];
            }
        }

        public Int32Parameter Status
        {
            get
            {
                return (Int32Parameter)this[FieldKeys.Status];
            }
        }

        /// <summary>
        /// Casts the raw Int32 status to and from AssignmentStatus.
        /// </summary>
        public AssignmentStatus StatusType
        {
            get
            {
                return (AssignmentStatus)Status.Value;
            }
            set
            {
                Status.Value = (int)value;
            }
        }

        public DateTimeParameter AcceptDate
        {
            get
            {
                return (DateTimeParameter)this[FieldKeys.AcceptDate];
            }
        }

        public DateTimeParameter CompleteDate
        {
            get
            {
                return (DateTimeParameter)this[FieldKeys.CompleteDate];
            }
        }

        public PercentParameter PercentComplete
        {
            get
            {
                return (PercentParameter)this[FieldKeys.PercentComplete];
            }
        }

        /// <summary>
        /// Resolved from the Executor relation; the getter yields null when the linked object is
        /// not a User. A change of this link updates Name in OnLinkChanged.
        /// </summary>
        public User Executor
        {
            get
            {
                return GetObject( RelationKeys.Executor ) as User;
            }
            set
            {
                SetLinkedObject( RelationKeys.Executor, value );
            }
        }

        public User StorageExecutor
        {
            get
            {
                return this.GetStorageLinkedObject<User>( RelationKeys.Executor );
            }
            set
            {
                this.SetStorageLinkedObject( RelationKeys.Executor, value, true );
            }
        }

        public bool IsCancelled => StatusType == AssignmentStatus.Cancelled;

        /// <summary>
        /// Explicit cast, so it throws InvalidCastException if the master object is not a
        /// ProcessAssignmentReferenceObject.
        /// </summary>
        public ProcessAssignmentReferenceObject Assignment => (ProcessAssignmentReferenceObject)MasterObject;

        protected override bool OnBeginingChanges()
        {
            var assignment = MasterObject;
            // A missing master passes; only an existing master with Changing false stops editing.
            if( assignment?.Changing == false )
                throw new InvalidOperationException( string.Format( DOCs.Resources.Strings.Messages.AssignmentNotInEditModeError, assignment ) );

            return base.OnBeginingChanges();
        }

        protected override bool OnDeleting()
        {
            // Deletion is allowed only for the author of a draft assignment; every other case
            // throws rather than returning false.
            if( IsAutorEditingDraft() )
                return true;

            throw new InvalidOperationException( string.Format( DOCs.Resources.Strings.Messages.CannotDeleteExecutorError ) );
        }

        public override bool CanChangeParameter( Parameters.Parameter p, object newValue )
        {
            var parameterGuid = p.ParameterInfo.Guid;
            // Name follows the Executor link, so direct edits need a system connection or the
            // author of a draft.
            if( parameterGuid == FieldKeys.Name )
                return _isEvreTro || IsAutorEditingDraft();

            if( parameterGuid == FieldKeys.Status )
            {
                var oldValue = (AssignmentStatus)p.Value;
                var status = (AssignmentStatus)newValue;

                // For non-system connections a suspended executor can never change status, and any
                // other status may move to Suspended. For example, InProgress to Suspended returns
                // true without asking the change manager, while Suspended to InProgress returns
                // false.
                if( !_isEvreTro )
                {
                    if( oldValue == AssignmentStatus.Suspended )
                        return false;

                    if( status == AssignmentStatus.Suspended )
                        return true;
                }

                // System connections, and the remaining non-system transitions, are decided by the
                // process assignment change manager.
                return ProcessAssignmentReferenceObject.ProcessAssignmentLinksAndParamsChangeManager.CanChangeStatus( oldValue, status );
            }

            // Percent complete is checked against the current status only.
            if( parameterGuid == FieldKeys.PercentComplete )
                return AssignmentReferenceObject.AssignmentLinksAndParamsChangeManager<ProcessAssignmentReferenceObject>.CanChangePercentCompleteByOnlyStatus( StatusType, (double)newValue );

            // Dates accept a write only from a system connection, or when the new value equals the
            // timestamp OnParameterChanged is writing at that moment. Any other value, or a write
            // outside that window, is refused.
            if( parameterGuid == FieldKeys.AcceptDate || parameterGuid == FieldKeys.CompleteDate )
                return _isEvreTro || ( _changeDateAccess.HasValue && _changeDateAccess.Value == (DateTime)newValue );

            return base.CanChangeParameter( p, newValue );
        }

        protected override void OnParameterChanged( Parameters.Parameter p, object oldValue )
        {
            base.OnParameterChanged( p, oldValue );

            if( p.ParameterInfo.Guid == FieldKeys.Status )
            {
                try
                {
                    // One timestamp feeds both _changeDateAccess and the dates written, so the
                    // equality check in CanChangeParameter passes for exactly this value.
                    var now = DateTime.Now;
                    _changeDateAccess = now;
                    // InProgress stamps AcceptDate; Completed sets PercentComplete to 1 and stamps
                    // CompleteDate; other statuses write no dates.
                    switch( StatusType )
                    {
                        case AssignmentStatus.InProgress:
                            AcceptDate.Value = now;
                            break;

                        case AssignmentStatus.Completed:
                            PercentComplete.Value = 1;
                            CompleteDate.Value = now;
                            break;
                    }
                }
                finally
                {
                    // Cleared even if a write throws, so later date edits from non-system
                    // connections are refused again.
                    _changeDateAccess = null;
                }
            }

            // Every parameter change, status or not, is reported to the owning assignment after
            // the local updates.
            Assignment.OnExecutorParameterChanged( this, p, oldValue );
        }

        public override bool CanChangeLink( Links.LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject )
        {
            // The Executor link follows the same rule as Name.
            if( link.LinkGroup.Guid == RelationKeys.Executor )
                return _isEvreTro || IsAutorEditingDraft();

            return base.CanChangeLink( link, addObject, removeObject );
        }

        protected override void OnLinkChanged( Links.LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
        {
            base.OnLinkChanged( link, addedObject, removedObject );

            if( link.LinkGroup.Guid == RelationKeys.Executor )
            {
                // Name mirrors the new executor's string form. Removing the executor (addedObject
                // null) sets Name to an empty string instead of null.
                Name.Value = ( addedObject != null ? addedObject + "" : null ) ?? string.Empty;
            }
        }

        bool IsAutorEditingDraft()
        {
            // True only when the row's author is the client user of this connection and the owning
            // assignment is a draft.
            return SystemFields.AuthorId == Reference.Connection.ClientView.UserId && Assignment.IsDraft;
        }
    }
}
