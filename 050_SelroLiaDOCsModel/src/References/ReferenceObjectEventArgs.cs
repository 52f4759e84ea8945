/*
 * Defines the event argument types for changes to reference objects. ModelEventArgs gives every
 * event a change type and a sender. ObjectChangedEventArgs adds the changed desktop object and two
 * methods a Reference uses to check and to raise the event. Each concrete class picks a
 * ParameterGroupEvent from its kind, its before/after state and sometimes the operation type, then
 * passes itself to reference.CanRaiseEvent or RaiseEvent. Before/after pairs differ in which
 * values they read from the object at construction and which the caller supplies.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.References
{
    public abstract class ModelEventArgs : EventArgs
    {
        /// <summary>
        /// Type drives ToString. Sender is what each subclass treats as the source: the object, the
        /// parameter, the link or the server handler.
        /// </summary>
        public abstract ObjectChangeType Type { get; }
        public abstract object Sender { get; }

        /// <summary>
        /// Returns only the change type's text, not the sender.
        /// </summary>
        public override string ToString()
        {
            return Type.EnumToString();
        }
    }
    
    public abstract class ObjectChangedEventArgs : ModelEventArgs
    {
        /// <summary>
        /// This is internal, so public callers see it only through Object or HierarchyLink.
        /// </summary>
        internal DesktopObject DesktopObject { get; }

        protected ObjectChangedEventArgs( DesktopObject desktopObject )
        {
            // The wrapped object is required. Object and HierarchyLink below are as-casts, so each
            // is null when the object is not of that type.
            this.DesktopObject = desktopObject ?? throw new ArgumentNullException( nameof( desktopObject ) );
        }

        public ReferenceObject Object => this.DesktopObject as ReferenceObject;
        public ComplexHierarchyLink HierarchyLink => this.DesktopObject as ComplexHierarchyLink;

        /// <summary>
        /// Subclasses map themselves to one ParameterGroupEvent and answer through
        /// reference.CanRaiseEvent. RaiseObjectChanged sends the same event through
        /// reference.RaiseEvent.
        /// </summary>
        internal abstract bool CanRaiseObjectChanged( Reference reference );

        internal abstract void RaiseObjectChanged( Reference reference );
    }

    /// <summary>
    /// A non-standard change of an object (ObjectChangeType.Special) that a part of the model raises
    /// itself as a macro event; the reference raises no ObjectChanged for it.
    /// </summary>
    public abstract class SpecialObjectChangedEventArgs : ObjectChangedEventArgs
    {
        /// <summary>
        /// Takes a ReferenceObject, so Object is set for these arguments. Sender stays abstract for
        /// subclasses.
        /// </summary>
        protected SpecialObjectChangedEventArgs( ReferenceObject referenceObject ) : base( referenceObject )
        {
        }

        public override ObjectChangeType Type => ObjectChangeType.Special;

        internal override bool CanRaiseObjectChanged( Reference reference ) => false;

        internal override void RaiseObjectChanged( Reference reference )
        {
        }
    }


    public class ObjectDesktopChangedEventArgs : ObjectChangedEventArgs
    {
        /// <summary>
        /// Settable so subclasses can mark themselves as before or after. A base instance left
        /// unset counts as Before, the enum's default value.
        /// </summary>
        internal TypeOfStateChange TypeOfChange { get; set; }

        internal ObjectDesktopChangedEventArgs( ReferenceObject referenceObject, DesktopOperationInfo operation ) : base(referenceObject)
        {
            Operation = operation ?? throw new ArgumentNullException( nameof( operation ) );
        }

        public DesktopOperationInfo Operation { get; }

        public override ObjectChangeType Type => ObjectChangeType.Desktop;

        public override object Sender => this.Object;

        /// <summary>
        /// Restore and DeleteFromRecycleBin map to events only in the Before state; any other
        /// operation, or the After state, gives null. Example: Restore with TypeOfChange After
        /// returns null.
        /// </summary>
        private ParameterGroupEvent GetGroupEvent()
        {
            if ( Operation.Type == DesktopOperationType.Restore )
            {
                if ( TypeOfChange == TypeOfStateChange.Before )
                    return ParameterGroupEvent.ReferenceObjectRestoring;
            }
            else if ( Operation.Type == DesktopOperationType.DeleteFromRecycleBin )
            {
                if ( TypeOfChange == TypeOfStateChange.Before )
                    return ParameterGroupEvent.ReferenceObjectDeletingFromRecycleBin;
            }

            return null;
        }

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            ParameterGroupEvent paramGroupEvent = GetGroupEvent();
            // A null event means there is nothing to raise, so the reference is not asked.
            return paramGroupEvent != null && reference.CanRaiseEvent( paramGroupEvent, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            ParameterGroupEvent paramGroupEvent = GetGroupEvent();

            // Uses the same mapping as CanRaiseObjectChanged; with no event this does nothing.
            if ( paramGroupEvent is not null )
                reference.RaiseEvent( paramGroupEvent, this );
        }

        internal enum TypeOfStateChange
        {
            Before,
            After
        }
    }

    public sealed class ObjectDesktopCheckInEventArgs : ObjectDesktopChangedEventArgs
    {
        internal ObjectDesktopCheckInEventArgs( ReferenceObject referenceObject, DesktopOperationInfo operation ) : base(referenceObject, operation)
        {
            // Check-in is reported after the fact, unlike the other desktop operations in this
            // file, which set Before.
            this.TypeOfChange = TypeOfStateChange.After;
        }

        /// <summary>
        /// Check-in and checking-in map to fixed events whatever Operation.Type is.
        /// </summary>
        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectCheckIn, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectCheckIn, this );
        }
    }

    public sealed class ObjectDesktopCheckingInEventArgs : ObjectDesktopChangedEventArgs
    {
        internal ObjectDesktopCheckingInEventArgs( ReferenceObject referenceObject, DesktopOperationInfo operation ) : base(referenceObject, operation)
        {
            this.TypeOfChange = TypeOfStateChange.Before;
        }

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectCheckingIn, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectCheckingIn, this );
        }
    }

    public sealed class ObjectDesktopCheckingOutEventArgs : ObjectDesktopChangedEventArgs
    {
        internal ObjectDesktopCheckingOutEventArgs( ReferenceObject referenceObject, DesktopOperationInfo operation ) : base( referenceObject, operation )
        {
            this.TypeOfChange = TypeOfStateChange.Before;
        }

        /// <summary>
        /// Separate from the base class's private GetGroupEvent; the overrides below call this one.
        /// A check-out done for deletion is reported as deleting, and every other check-out as
        /// checking out.
        /// </summary>
        private ParameterGroupEvent GetGroupEvent()
        {
            if ( this.Operation.Type == DesktopOperationType.CheckOutForDelete )
                return ParameterGroupEvent.ReferenceObjectDeleting;

            return ParameterGroupEvent.ReferenceObjectCheckingOut;
        }

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( this.GetGroupEvent(), this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( this.GetGroupEvent(), this );
        }
    }

    public sealed class ObjectDesktopUndoingCheckOutEventArgs : ObjectDesktopChangedEventArgs
    {
        internal ObjectDesktopUndoingCheckOutEventArgs( ReferenceObject referenceObject, DesktopOperationInfo operation ) : base( referenceObject, operation )
        {
            this.TypeOfChange = TypeOfStateChange.Before;
        }

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectUndoCheckOut, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectUndoCheckOut, this );
        }
    }

    public sealed class ObjectOrderChangedEventArgs : ObjectChangedEventArgs
    {
        internal ObjectOrderChangedEventArgs( ReferenceObject referenceObject, int oldOrder ) : base( referenceObject )
        {
            // The old order is captured at construction, while NewOrder reads the object's current
            // order each time it is accessed.
            this.OldOrder = oldOrder;
        }

        public override ObjectChangeType Type => ObjectChangeType.Order;

        public int OldOrder { get; }

        public int NewOrder => this.Object.SystemFields.Order.Value;

        public override object Sender => this.Object;

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectOrderChanged, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectOrderChanged, this );
        }
    }

    public abstract class ObjectParameterChangedEventArgsBase : ObjectChangedEventArgs
    {
        protected ObjectParameterChangedEventArgsBase( ReferenceObject referenceObject, Parameter parameter, object oldValue, object newValue ) : base(referenceObject)
        {
            this.Parameter = parameter ?? throw new ArgumentNullException( nameof( parameter ) );
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public Parameter Parameter { get; }
        public object NewValue { get; }
        public object OldValue { get; }

        public override ObjectChangeType Type => ObjectChangeType.Parameter;

        /// <summary>
        /// Parameter events use the parameter as sender, whereas the desktop, order, signature and
        /// stage events use the object.
        /// </summary>
        public override object Sender => this.Parameter;

        internal enum TypeOfParameterChange 
        {
            Before,
            After
        }
        /// <summary>
        /// Lets code holding the base type tell the changing and changed parameter events apart.
        /// </summary>
        internal abstract TypeOfParameterChange TypeOfChange { get; }
    }

    public sealed class ObjectParameterChangedEventArgs : ObjectParameterChangedEventArgsBase
    {
        /// <summary>
        /// The change is already applied, so the new value is read from the parameter now. If
        /// parameter is null, ?. passes null and the base constructor still throws
        /// ArgumentNullException.
        /// </summary>
        internal ObjectParameterChangedEventArgs( ReferenceObject referenceObject, Parameter parameter, object oldValue ) : base( referenceObject, parameter, oldValue, parameter?.Value )
        {
        }

        internal override TypeOfParameterChange TypeOfChange => TypeOfParameterChange.After;

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectParameterChanged, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectParameterChanged, this );
        }
    }

    public sealed class ObjectParameterChangingEventArgs : ObjectParameterChangedEventArgsBase
    {
        /// <summary>
        /// Raised before the change: the old value is the parameter's current value and the caller
        /// supplies the pending one.
        /// </summary>
        internal ObjectParameterChangingEventArgs( ReferenceObject referenceObject, Parameter parameter, object newValue ) : base( referenceObject, parameter, parameter?.Value, newValue )
        {
        }

        internal override TypeOfParameterChange TypeOfChange => TypeOfParameterChange.Before;

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectParameterChanging, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectParameterChanging, this );
        }
    }

    public sealed class ObjectSignatureChangedEventArgs : ObjectChangedEventArgs
    {
        internal ObjectSignatureChangedEventArgs( ReferenceObject referenceObject, Signature signature) : base(referenceObject)
        {
            this.Signature = signature ?? throw new ArgumentNullException( nameof( signature ) );
        }

        public Signature Signature { get; }

        public override ObjectChangeType Type => ObjectChangeType.Signature;

        public override object Sender => this.Object;

        /// <summary>
        /// Not set by the constructor; the creator assigns it after construction.
        /// </summary>
        public SignatureOperationType OperationType { get; internal set; }

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectSignatureChanged, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectSignatureChanged, this );
        }
    }

    public abstract class ObjectStageChangedEventArgsBase : ObjectChangedEventArgs
    {
        /// <summary>
        /// The arguments come in this order: newStage first, then oldStage.
        /// </summary>
        protected ObjectStageChangedEventArgsBase( ReferenceObject referenceObject, Stage newStage, Stage oldStage ) : base( referenceObject)
        {
            this.NewStage = newStage;
            this.OldStage = oldStage;
        }

        public Stage NewStage { get; }
        public Stage OldStage { get; }

        public override ObjectChangeType Type => ObjectChangeType.Stage;

        public override object Sender => this.Object;

        internal enum TypeOfStateChange
        {
            Before,
            After
        }
        internal abstract TypeOfStateChange TypeOfChange { get; }
    }

    public sealed class ObjectStageChangedEventArgs : ObjectStageChangedEventArgsBase
    {
        /// <summary>
        /// After the change the object's current stage is the new one; it is null when the object
        /// has no stage set.
        /// </summary>
        internal ObjectStageChangedEventArgs( ReferenceObject referenceObject, Stage oldStage ) : base(referenceObject, referenceObject.SystemFields.Stage?.Stage, oldStage)
        {
        }

        internal override TypeOfStateChange TypeOfChange => TypeOfStateChange.After;

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectStageChanged, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectStageChanged, this );
        }
    }

    public sealed class ObjectStageChangingEventArgs : ObjectStageChangedEventArgsBase
    {
        /// <summary>
        /// Before the change the current stage is the old one, and the caller supplies the stage
        /// being entered.
        /// </summary>
        internal ObjectStageChangingEventArgs( ReferenceObject referenceObject, Stage newStage ): base( referenceObject, newStage, referenceObject.SystemFields.Stage?.Stage )
        {
        }

        internal override TypeOfStateChange TypeOfChange => TypeOfStateChange.Before;

        internal override bool CanRaiseObjectChanged( Reference reference )
        {
            return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectStageChanging, this );
        }

        internal override void RaiseObjectChanged( Reference reference )
        {
            reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectStageChanging, this );
        }
    }

    /// <summary>
    /// Not an object change: it carries a server event handler, which is also the sender. It has no
    /// desktop object and no raise methods.
    /// </summary>
    public sealed class ServerEventArgs : ModelEventArgs, IServerEventHandlerProvider
    {
        public ServerEventArgs(ServerEventHandler serverEventHandler)
        {
            this.ServerEventHandler = serverEventHandler ?? throw new ArgumentNullException( nameof( serverEventHandler ) );
        }

        public ServerEventHandler ServerEventHandler { get; }

        public override ObjectChangeType Type => ObjectChangeType.ServerEvent;

        public override object Sender => this.ServerEventHandler;
    }

    public abstract class ObjectLinkChangedEventArgsBase : ObjectChangedEventArgs
    {
        /// <summary>
        /// Takes any DesktopObject, so the changed object may be a hierarchy link rather than a
        /// reference object. A link is required here. The second constructor leaves Link,
        /// AddedObject and RemovedObject unset for subclasses to fill through the protected
        /// setters.
        /// </summary>
        protected ObjectLinkChangedEventArgsBase( DesktopObject desktopObject, LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject ) : base( desktopObject )
        {
            this.Link = link ?? throw new ArgumentNullException( nameof( link ) );
            this.AddedObject = addedObject;
            this.RemovedObject = removedObject;
        }

        protected ObjectLinkChangedEventArgsBase( DesktopObject desktopObject ) : base( desktopObject )
        {
        }

        public LinkInfo Link { get; protected set; }
        public ReferenceObject AddedObject { get; protected set; }
        public ReferenceObject RemovedObject { get; protected set; }

        public override ObjectChangeType Type => ObjectChangeType.Link;

        /// <summary>
        /// The link is the sender; with the short constructor it is null until a subclass sets it.
        /// </summary>
        public override object Sender => this.Link;

        internal enum TypeOfLinkChange
        {
            Before,
            After
        }
        internal abstract TypeOfLinkChange TypeOfChange { get; }
    }
}
