/*
 * Records reversible edits to reference objects and replays them in groups. Each UndoAction
 * subclass stores enough to reverse and reapply one change: a parameter value, an order
 * dictionary, a one-to-one or one-to-many link, a deletion, a restoration, a replacement or a
 * reordering. ReferenceObjectUndoAction keeps the object's guid plus a path of master guids
 * through table one-to-many links, so the live object is looked up again at each undo or redo
 * instead of being held. UndoBlock keeps its actions newest first. It undoes them in that order
 * and redoes them in reverse, wrapping each action in BeginEdit/EndEdit and sharing a
 * ReferenceObjectSaveSet that is either ended or cancelled as a whole. The key classes give
 * actions a comparable identity: CompareTo returns -1 for any key of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Structure;
using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Undo
{
    /// <summary>
    /// Reverses a deletion by restoring the object, and any captured descendants, from the recycle
    /// bin; Redo deletes it again.
    /// </summary>
    internal class DeleteObjectUndoAction : ReferenceObjectUndoAction
    {
        public DeleteObjectUndoAction( ReferenceObject referenceObject )
            : base( referenceObject )
        {
            SetName( string.Format( "{0} {1}", Strings.Texts.ObjectDeletingEventName, referenceObject.ToString() ) );
            // Descendant guids are captured only for Simple hierarchies, while the children are
            // still loadable, so that Undo can restore the whole subtree in one Restore call.
            if ( referenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple )
                _children = referenceObject.Children.RecursiveLoad().Select( o => o.Guid ).ToArray();
            // The original position is kept so the restored object can be put back in place; it
            // stays null when the group has no order, which makes Undo skip reordering.
            if( referenceObject.Reference.ParameterGroup.SupportsOrder )
                _objectOrder = referenceObject.SystemFields.Order;
        }

        /// <summary>
        /// False makes UndoBlock end the current save set before this action during undo, and makes
        /// GetObjects leave this object out of BeginEdit/EndEdit.
        /// </summary>
        public override bool EditLastObject
        {
            get { return false; }
        }

        public override void Undo()
        {
            // Restoring needs a recycle bin, so Undo fails at once rather than searching for
            // objects that cannot be restored.
            if ( !Reference.ParameterGroup.ReferenceGroup.SupportsRecycleBin )
                throw new InvalidOperationException( string.Format( Strings.Messages.RecycleBinSupportError, Reference.ToString() ) );

            List<ReferenceObject> referenceObjects;

            // Deleted objects are only visible to Find while LoadDeleted is true. The finally
            // block puts the caller's setting back even if the search throws.
            bool loadDeleted = Reference.LoadSettings.LoadDeleted;
            Reference.LoadSettings.LoadDeleted = true;

            try
            {
                if ( _children != null && _children.Length > 0 )
                {
                    // Union puts the object's guid first and drops duplicates. The resulting count
                    // is passed as the maximum, so every requested guid can be returned: one
                    // object with three children gives four ids and a maximum of 4.
                    var ids = new[] { ObjectGuid }.Union( _children ).ToArray();
                    referenceObjects = Reference.FindWithMaxCount( Reference.ParameterGroup.Parameters.Find( SystemParameterType.Guid ), ComparisonOperator.IsOneOf, ids, ids.Length );
                }
                else
                {
                    referenceObjects = new List<ReferenceObject>();
                    // Without children only the object itself is looked up. A null result leaves
                    // the list empty, so Restore receives an empty array.
                    var ro = Reference.Find( ObjectGuid );
                    if( ro != null )
                        referenceObjects.Add( ro );
                }
            }
            finally
            {
                Reference.LoadSettings.LoadDeleted = loadDeleted;
            }

            if( referenceObjects != null )
            {
                // Only objects actually in the recycle bin are restored, so objects that were
                // already restored some other way are skipped.
                var restored = Desktop.Desktop.Restore( referenceObjects.Where(o => o.IsInRecycleBin ).ToArray(), "undo", false, 500 );
                // The order is reapplied only when one was captured at deletion and Restore
                // returned objects. The match is by guid among the returned items.
                if( _objectOrder.HasValue && restored != null )
                {
                    // ReSharper disable once PossibleMultipleEnumeration
                    var restoredObj = restored.OfType<ReferenceObject>().FirstOrDefault( o => o.SystemFields.Guid == ObjectGuid );
                    // Support for ordering is checked again on the restored object's own reference
                    // before its order is set.
                    if( restoredObj != null && restoredObj.Reference.ParameterGroup.SupportsOrder )
                        restoredObj.Reference.SetObjectsOrder( restoredObj, _objectOrder.Value );
                }
            }
        }

        /// <summary>
        /// Redo does nothing when the object can no longer be found through the stored path.
        /// </summary>
        public override void Redo()
        {
            if( ReferenceObject == null )
                return;
            
            ReferenceObject.Delete();
        }

        /// <summary>
        /// This uses the same key type as RestoreObjectUndoAction, keyed by object guid.
        /// </summary>
        public override IActionKey GetKey()
        {
            return new CreateActionKey( ObjectGuid );
        }

        private Guid[] _children = null;

        private int? _objectOrder = null;
    }

    /// <summary>
    /// Records that two objects swapped places. A swap reverses itself, so Undo and Redo run the
    /// same DoMove.
    /// </summary>
    internal class MoveReferenceObjectAction : UndoAction
    {
        public MoveReferenceObjectAction( ReferenceObject firstMovedObject, ReferenceObject secondMovedObject )
        {
            _firstMovedObject = firstMovedObject;
            _secondMovedObject = secondMovedObject;
        }

        public override string Name
        {
            get { return string.Format( Strings.Texts.Moving, _firstMovedObject[ 0 ] ); }
        }

        public override void Undo()
        {
            DoMove();
        }

        public override void Redo()
        {
            DoMove();
        }

        private void DoMove()
        {
            _firstMovedObject.Swap( _secondMovedObject );
        }

        /// <summary>
        /// This action has no key; any call to GetKey throws.
        /// </summary>
        public override IActionKey GetKey()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The edit hooks are empty, so this action neither begins changes on objects nor joins the
        /// block's save set.
        /// </summary>
        public override void BeginEdit( ReferenceObjectSaveSet saveSet )
        {
        }

        public override void EndEdit()
        {
        }

        public override void CancelEdit()
        {
        }

        public override bool EditLastObject
        {
            get { return false; }
        }

        private readonly ReferenceObject _firstMovedObject;
        private readonly ReferenceObject _secondMovedObject;
    }

    /// <summary>
    /// Undoes changes to an order parameter whose value is a guid-to-int dictionary, using
    /// UpdateTasksDicitionary instead of UpdateValue.
    /// </summary>
    internal class OrderParameterUndoAction : ParameterUndoAction
    {
        public OrderParameterUndoAction(
            ReferenceObject referenceObject,
            int parameterId,
            SortedDictionary<Guid, int> oldValue,
            SortedDictionary<Guid, int> newValue,
            bool isModified )
            : base( referenceObject, parameterId, oldValue, newValue, isModified )
        {
        }

        /// <summary>
        /// The as-cast yields null when the parameter at ParameterId is not an OrderParameter.
        /// </summary>
        protected OrderParameter OrderParameter => Parameter as OrderParameter;

        public override void Undo()
        {
            
            if( ReferenceObject == null )
                return;
            // If the stored value is not a SortedDictionary, Undo returns before touching the
            // modified flag.
            if( OldValue is SortedDictionary<Guid, int> )
                OrderParameter.UpdateTasksDicitionary( (SortedDictionary<Guid, int>)OldValue );
            else
                return;
            // Undo puts back the modified flag recorded with the action, while Redo always marks
            // the parameter modified.
            Parameter.SetModified( Modified );
        }

        public override void Redo()
        {
            if( ReferenceObject == null )
                return;
            if( NewValue is SortedDictionary<Guid, int> )
                OrderParameter.UpdateTasksDicitionary( (SortedDictionary<Guid, int>)NewValue );
            else
                return;
            Parameter.SetModified( true );
        }
    }

    /// <summary>
    /// Identifies a parameter edit by object guid and parameter id. The guid is compared first,
    /// then the id; for example, the same guid with ids 3 and 5 gives a negative result.
    /// </summary>
    internal class ParameterActionKey : IActionKey
    {
        public ParameterActionKey( Guid objectId, int parameterId )
        {
            _data = new KeyValuePair<Guid, int>( objectId, parameterId );
        }

        public int CompareTo( IActionKey key )
        {
            var actionKey = key as ParameterActionKey;
            if( actionKey == null )
                return -1;

            int result = _data.Key.CompareTo( actionKey._data.Key );
            if( result == 0 )
                return _data.Value.CompareTo( actionKey._data.Value );

            return result;
        }

        private KeyValuePair<Guid, int> _data;
    }

    internal class ParameterUndoAction : ReferenceObjectUndoAction
    {
        /// <summary>
        /// While the object is in a stand-alone change, the action binds to its ChangingObject, so
        /// the recorded guid and path are taken from that copy.
        /// </summary>
        public ParameterUndoAction(ReferenceObject referenceObject, int parameterId, object oldValue, object newValue, bool isModified)
            : base(referenceObject.Changing && referenceObject.ChangingObject.StandAloneChanging ? referenceObject.ChangingObject : referenceObject)
        {
            ParameterId = parameterId;

            OldValue = oldValue;
            NewValue = newValue;
            
            Modified = isModified;
        }

        protected int ParameterId { get; set; }

        /// <summary>
        /// Parameter is looked up on every access through ReferenceObject, which is why Undo and
        /// Redo check ReferenceObject for null first.
        /// </summary>
        protected Parameters.Parameter Parameter
        {
            get { return ReferenceObject[ParameterId]; }
        }

        protected object OldValue { get; set; }

        protected object NewValue { get; set; }

        protected bool Modified { get; set; }

        public override void Undo()
        {
            if (ReferenceObject == null)
                return;

            // Undo restores the old value and the recorded modified flag; Redo sets the new value
            // and always marks the parameter modified.
            Parameter.UpdateValue(OldValue);            
            Parameter.SetModified( Modified );
        }

        public override void Redo()
        {
            if (ReferenceObject == null)
                return;

            Parameter.UpdateValue(NewValue);
            Parameter.SetModified( true );
        }

        public override IActionKey GetKey()
        {
            return new ParameterActionKey( ObjectGuid, ParameterId );
        }

        /// <summary>
        /// Merge keeps this action's OldValue and takes the other action's NewValue. If this action
        /// went A→B and the argument ends at C, this action now goes A→C. Arguments of other types
        /// are ignored.
        /// </summary>
        public override void Merge(UndoAction action)
        {
            var prevAction = action as ParameterUndoAction;
            if (prevAction == null)
                return;

            NewValue = prevAction.NewValue;
        }
    }

    /// <summary>
    /// Base for actions on one object that may sit inside nested table links. It stores the path to
    /// the object rather than the object, and brackets each edit by beginning and ending changes
    /// along that path.
    /// </summary>
    internal abstract class ReferenceObjectUndoAction : UndoAction
    {
        public ReferenceObjectUndoAction(ReferenceObject referenceObject)
        {
            Reference reference = referenceObject.Reference;
            // This climbs from the object's reference through each table one-to-many link,
            // recording a pair of link group guid and master object guid at each level. The walk
            // stops at the first reference that is not such a table.
            while (reference.LinkInfo != null && reference.LinkInfo.IsTableOneToMany)
            {
                ReferenceObject masterObject = reference.LinkInfo.MasterObject;
                referencePath.Add(new KeyValuePair<Guid, Guid>(reference.ParameterGroup.Guid, masterObject.SystemFields.Guid));
                reference = reference.LinkInfo.MasterObject.Reference;
            }

            // Pairs are collected from the innermost level outward, so reversing them makes the
            // path run from the top master downward, the order in which Reference and GetObjects
            // replay it.
            referencePath.Reverse();

            // MasterReference is the topmost reference reached by the climb, where every replay of
            // the path starts.
            MasterReference = reference;
            ObjectGuid = referenceObject.SystemFields.Guid;
            // This default name is replaced by subclasses that call SetName.
            _name = string.Format(Strings.Texts.EditActionToStringText, referenceObject);
        }

        public void SetName(string name)
        {
            _name = name;
        }

        public override string Name
        {
            get { return _name; }
        }

        public Reference MasterReference { get; set; }

        public Guid ObjectGuid { get; set; }

        private List<KeyValuePair<Guid, Guid>> referencePath = new List<KeyValuePair<Guid, Guid>>();

        /// <summary>
        /// The path is replayed on every access: find each master by guid, then follow its to-many
        /// link keyed by the link group guid into the nested reference.
        /// </summary>
        public Reference Reference
        {
            get
            {
                Reference reference = MasterReference;
                foreach (KeyValuePair<Guid, Guid> path in referencePath)
                    reference = reference.Find(path.Value).Links.ToMany[path.Key].LinkReference;

                return reference;
            }
        }

        /// <summary>
        /// The object is found again by guid on every access, so it reflects the current state and
        /// is null when the object is gone; callers check for that.
        /// </summary>
        public ReferenceObject ReferenceObject
        {
            get
            {
                if( this.Reference == null )
                    return null;
                return Reference.Find(ObjectGuid);
            }
        }

        /// <summary>
        /// Returns the chain of masters from top to bottom, optionally followed by the target
        /// object, or null if any step is missing. A master in a stand-alone change is replaced by
        /// its EditableObject, so edits go to the copy being changed.
        /// </summary>
        private List<ReferenceObject> GetObjects( bool includeLast = true )
        {
            var result = new List<ReferenceObject>();

            Reference reference = MasterReference;
            foreach (KeyValuePair<Guid, Guid> path in referencePath)
            {
                var referenceObject = reference.Find(path.Value);
                if (referenceObject == null)
                    return null;

                if (referenceObject.StandAloneChanging)
                    referenceObject = referenceObject.EditableObject;

                result.Add( referenceObject );
                reference = referenceObject.Links.ToMany[path.Key].LinkReference;
            }

            if( !includeLast )
                return result;

            var lastObject = reference.Find( ObjectGuid );
            if( lastObject == null )
                return null;

            result.Add( lastObject );

            return result;
        }

        public override bool EditLastObject
        {
            get { return true; }
        }

        /// <summary>
        /// Master objects begin changes only if they are not already changing, and they join the
        /// save set, which ends their changes later. Nested objects always begin changes here and
        /// end them in EndEdit.
        /// </summary>
        public override void BeginEdit( ReferenceObjectSaveSet saveSet )
        {
            var objects = this.GetObjects( this.EditLastObject );
            if( objects == null )
                return;

            foreach( var ro in objects )
            {
                if( ro.IsMaster )
                {
                    if( !ro.Changing )
                        ro.BeginChanges( true );

                    saveSet.Add( ro );
                }
                else
                {
                    ro.BeginChanges(true);
                }
            }
        }

        /// <summary>
        /// Changes are ended innermost first, so nested rows are finished before their masters.
        /// Masters are skipped because the save set ends their changes.
        /// </summary>
        public override void EndEdit()
        {
            var objects = this.GetObjects( this.EditLastObject );
            if( objects == null )
                return;

            objects.Reverse();

            foreach( var ro in objects )
            {
                if( !ro.IsMaster )
                    ro.EndChanges();
            }
        }

        /// <summary>
        /// Changes are cancelled in the same innermost-first order; masters are again left to the
        /// save set.
        /// </summary>
        public override void CancelEdit()
        {
            var objects = this.GetObjects( this.EditLastObject );
            if( objects == null )
                return;

            objects.Reverse();

            foreach( var ro in objects )
            {
                if( !ro.IsMaster )
                    ro.CancelChanges();
            }
        }

        private string _name;
    }

    /// <summary>
    /// Identifies a replacement by the replaced object's guid.
    /// </summary>
    internal class ReplaceObjectActionKey : IActionKey
    {
        private Guid _guid;

        public ReplaceObjectActionKey( Guid guid )
        {
            _guid = guid;
        }

        public int CompareTo( IActionKey key )
        {
            var actionKey = key as ReplaceObjectActionKey;
            if( actionKey == null )
                return -1;

            return _guid.CompareTo(actionKey._guid);
        }
    }

    /// <summary>
    /// Records that one object replaced another, by swapping which of the two is marked not actual.
    /// </summary>
    internal class ReplaceObjectUndoAction : UndoAction
    {
        public ReplaceObjectUndoAction(ReferenceObject oldObject, ReferenceObject newObject)
        {
            OldObject = oldObject;
            NewObject = newObject;
        }

        private ReferenceObject OldObject { get; set; }

        private ReferenceObject NewObject { get; set; }

        /// <summary>
        /// Undo makes the old object actual again and marks the new one not actual relative to it;
        /// Redo does the reverse.
        /// </summary>
        public override void Undo()
        {
            OldObject.IsNotActual = false;
            NewObject.SetNotActual(OldObject, true);
        }

        public override void Redo()
        {
            NewObject.IsNotActual = false;
            OldObject.SetNotActual(NewObject, true);
        }

        /// <summary>
        /// True means UndoBlock keeps the current save set when this action runs during undo; the
        /// empty hooks add nothing to it.
        /// </summary>
        public override bool EditLastObject
        {
            get { return true; }
        }

        public override void BeginEdit( ReferenceObjectSaveSet saveSet )
        {
        }

        public override void EndEdit()
        {
        }

        public override void CancelEdit()
        {
        }

        public override string Name
        {
            get { return string.Format(Strings.Texts.UserTypeChangeDialogText, OldObject.ToString()); }
        }

        /// <summary>
        /// The key is the guid of the object that was replaced.
        /// </summary>
        public override IActionKey GetKey()
        {
            return new ReplaceObjectActionKey(OldObject.SystemFields.Guid);
        }
    }

    /// <summary>
    /// Reverses a restoration from the recycle bin: Undo deletes the object again and Redo restores
    /// it once more.
    /// </summary>
    internal class RestoreObjectUndoAction : ReferenceObjectUndoAction
    {
        public RestoreObjectUndoAction(ReferenceObject referenceObject)
            : base(referenceObject)
        {
        }

        public override void Undo()
        {
            ReferenceObject?.Delete();
        }

        public override void Redo()
        {
            var ro = FindObjectInRecycleBin();
            if (ro != null)
                Desktop.Desktop.Restore(ro, string.Empty, false, 500, true);
        }

        /// <summary>
        /// Deleted objects are visible only while LoadDeleted is true, and the setting is put back
        /// in finally. An object found outside the recycle bin is treated as not found.
        /// </summary>
        private ReferenceObject FindObjectInRecycleBin()
        {
            var loadDeleted = Reference.LoadSettings.LoadDeleted;
            Reference.LoadSettings.LoadDeleted = true;

            try
            {
                var ro = ReferenceObject;
                return ro != null && ro.IsInRecycleBin ? ro : null;
            }
            finally
            {
                Reference.LoadSettings.LoadDeleted = loadDeleted;
            }
        }

        /// <summary>
        /// This uses the same key type as DeleteObjectUndoAction.
        /// </summary>
        public override IActionKey GetKey()
        {
            return new CreateActionKey(ObjectGuid);
        }

        public override bool EditLastObject
        {
            get { return false; }
        }
    }
    
    /// <summary>
    /// Keys for reordering are equal only for the same guid sequence in the same order with the
    /// same order value. With equal sequences the result is the difference in order, so 5 against 3
    /// gives 2; otherwise the result is -1.
    /// </summary>
    internal class SetReferenceObjectOrderActionKey : IActionKey
    {
        public SetReferenceObjectOrderActionKey( IEnumerable<Guid> ids, int order)
        {
            this._objects = ids.ToArray();
            this._order = order;
        }

        public int CompareTo( IActionKey other )
        {
            var okey = other as SetReferenceObjectOrderActionKey;
            if( okey == null )
                return -1;

            if( this._objects.SequenceEqual( okey._objects ) )
                return this._order - okey._order;

            return -1;
        }

        private readonly Guid[] _objects;

        private readonly int _order;
    }

    /// <summary>
    /// Records a move of one or more objects between two order values. The first object's reference
    /// reorders the whole set, so the collection must not be empty.
    /// </summary>
    internal class SetReferenceObjectOrderAction : UndoAction
    {
        public SetReferenceObjectOrderAction( IEnumerable<ReferenceObject> objects, int prevOrder, int newOrder)
        {
            this._objects = objects.ToArray();
            this._prevOrder = prevOrder;
            this._newOrder = newOrder;
        }

        public override string Name
        {
            // A single object is named in the text; several objects get a generic moving text.
            get { return _objects.Length > 1 ? Strings.Texts.ObjectsMoving : string.Format( Strings.Texts.Moving, _objects[ 0 ] ); }
        }

        public override void Undo()
        {
            _objects[ 0 ].Reference.SetObjectsOrder( _objects, _prevOrder );
        }

        public override void Redo()
        {
            _objects[ 0 ].Reference.SetObjectsOrder( _objects, _newOrder );
        }

        public override IActionKey GetKey()
        {
            throw new NotSupportedException();
        }

        public override void BeginEdit( ReferenceObjectSaveSet saveSet )
        {
        }

        public override void EndEdit()
        {
        }

        public override void CancelEdit()
        {
        }

        public override bool EditLastObject
        {
            get { return false; }
        }

        private readonly ReferenceObject[] _objects;
        private readonly int _prevOrder;
        private readonly int _newOrder;
    }

    /// <summary>
    /// Identifies a one-to-many link edit by object guid, then link group guid.
    /// </summary>
    internal class ToManyLinkKey : IActionKey
    {
        public ToManyLinkKey( Guid objectId, Guid linkGuid )
        {
            _data = new KeyValuePair<Guid, Guid>( objectId, linkGuid );
        }

        public int CompareTo( IActionKey key )
        {
            var actionKey = key as ToManyLinkKey;
            if( actionKey == null )
                return -1;

            int result = _data.Key.CompareTo( actionKey._data.Key );
            if( result == 0 )
                return _data.Value.CompareTo( actionKey._data.Value );

            return result;
        }

        private KeyValuePair<Guid, Guid> _data;
    }

    /// <summary>
    /// Reverses edits to a one-to-many link, using the ids of linked objects that were added or
    /// deleted when the action was created.
    /// </summary>
    internal class ToManyLinkUndoAction : ReferenceObjectUndoAction
    {
        public ToManyLinkUndoAction(ReferenceObject referenceObject, References.Links.OneToManyLink link)
            : base(referenceObject)
        {
            LinkReference = link.LinkReference;
            LinkGuid = link.LinkGroup.Guid;

            // Ids are stored rather than objects and are looked up in LinkReference at replay
            // time; ids that no longer resolve are skipped.
            AddedObjects = link.GetAddedObjectsIds();
            DeletedObjects = link.GetDeletedObjectsIds();

            SetName(string.Format("{0} \"{1}\"", Strings.Texts.ChangeLinkEventName, referenceObject.ToString()));
        }

        private Guid LinkGuid { get; set; }

        private Reference LinkReference { get; set; }

        private List<int> AddedObjects { get; set; }

        private List<int> DeletedObjects { get; set; }

        /// <summary>
        /// Undo removes the objects that were added and adds back the ones that were deleted; Redo
        /// does the opposite.
        /// </summary>
        public override void Undo()
        {
            if( ReferenceObject == null )
                return;

            foreach (int id in AddedObjects)
            {
                var linkedRef = LinkReference.Find(id);
                if (linkedRef != null)
                    ReferenceObject.RemoveLinkedObject(LinkGuid, linkedRef);
            }

            foreach (int id in DeletedObjects)
            {
                var linkedRef = LinkReference.Find(id);
                if (linkedRef != null)
                    ReferenceObject.AddLinkedObject(LinkGuid, linkedRef);
            }
        }

        public override void Redo()
        {
            if( ReferenceObject == null )
                return;

            foreach (int id in AddedObjects)
            {
                var linkedRef = LinkReference.Find(id);
                if (linkedRef != null)
                    ReferenceObject.AddLinkedObject(LinkGuid, linkedRef);
            }

            foreach (int id in DeletedObjects)
            {
                var linkedRef = LinkReference.Find(id);
                if (linkedRef != null)
                    ReferenceObject.RemoveLinkedObject(LinkGuid, linkedRef);
            }
        }

        public override IActionKey GetKey()
        {
            return new ToManyLinkKey( ObjectGuid, LinkGuid );
        }
    }

    /// <summary>
    /// Identifies a one-to-one link edit by object guid, then link group guid.
    /// </summary>
    internal class ToOneLinkKey : IActionKey
    {
        public ToOneLinkKey( Guid objectId, Guid linkGuid )
        {
            _data = new KeyValuePair<Guid, Guid>( objectId, linkGuid );
        }

        public int CompareTo( IActionKey key )
        {
            var actionKey = key as ToOneLinkKey;
            if( actionKey == null )
                return -1;

            int result = _data.Key.CompareTo( actionKey._data.Key );
            if( result == 0 )
                return _data.Value.CompareTo( actionKey._data.Value );

            return result;
        }

        private KeyValuePair<Guid, Guid> _data;
    }

    /// <summary>
    /// Reverses a one-to-one link change by setting the link back to the old or new object, each
    /// stored by id.
    /// </summary>
    internal class ToOneLinkUndoAction : ReferenceObjectUndoAction
    {
        public ToOneLinkUndoAction(
            ReferenceObject referenceObject,
            References.Links.OneToOneLink link,
            ReferenceObject newObject,
            ReferenceObject oldObject )
            : base(referenceObject)
        {
            LinkGuid = link.LinkGroup.Guid;
            LinkReference = link.LinkReference;

            // An id of 0 stands for no linked object; Undo and Redo turn any id that is not
            // positive into null, which clears the link.
            NewObjectId = newObject != null ? newObject.SystemFields.Id : 0;
            OldObjectId = oldObject != null ? oldObject.SystemFields.Id : 0;

            SetName(string.Format("{0} \"{1}\"", Strings.Texts.ChangeLinkEventName, referenceObject.ToString()));
        }

        private Reference LinkReference { get; set; }

        private int OldObjectId { get; set; }

        private int NewObjectId { get; set; }

        private Guid LinkGuid { get; set; }

        public override void Undo()
        {
            if( ReferenceObject == null )
                return;
            
            ReferenceObject.SetLinkedObject( LinkGuid, OldObjectId > 0 ? LinkReference.Find( OldObjectId ) : null );
        }

        public override void Redo()
        {
            if( ReferenceObject == null )
                return;
            
            ReferenceObject.SetLinkedObject( LinkGuid, NewObjectId > 0 ? LinkReference.Find( NewObjectId ) : null );
        }

        public override IActionKey GetKey()
        {
            return new ToOneLinkKey( ObjectGuid, LinkGuid );
        }
    }

    /// <summary>
    /// Contract for one reversible change. UndoBlock calls BeginEdit before Undo or Redo, EndEdit
    /// after success and CancelEdit when either throws.
    /// </summary>
    internal abstract class UndoAction
    {
        public virtual string Name
        {
            get { return ""; }
        }

        public abstract void Undo();

        public abstract void Redo();

        public abstract IActionKey GetKey();

        /// <summary>
        /// By default merging does nothing.
        /// </summary>
        public virtual void Merge( UndoAction action )
        {
        }

        public abstract void BeginEdit( ReferenceObjectSaveSet saveSet );

        public abstract void EndEdit();

        public abstract void CancelEdit();

        /// <summary>
        /// During block undo, false makes the block end its current save set and start a new one
        /// before this action; redo ignores it.
        /// </summary>
        public abstract bool EditLastObject { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Tracks a block's state. Undo runs only if the block is not already Restored, and Redo only
    /// if it is not already Closed. The state changes only after the work succeeds, so a throwing
    /// action leaves it unchanged.
    /// </summary>
    public abstract class UndoBlockBase
    {
        protected UndoBlockBase()
        {
            State = BlockState.Opened;
        }

        public BlockState State { get; private set; }

        public virtual bool AllowAddAction
        {
            get { return true; }
        }

        public void Undo()
        {
            if( this.State == BlockState.Restored )
                return;

            ExecuteUndoAction();
            State = BlockState.Restored;
        }

        public void Redo()
        {
            if( this.State == BlockState.Closed )
                return;

            ExecuteRedoAction();
            State = BlockState.Closed;
        }

        public void Close()
        {
            State = BlockState.Closed;
        }

        public abstract bool CanClose();

        public abstract string Name { get; }

        protected abstract void ExecuteUndoAction();

        protected abstract void ExecuteRedoAction();
    }

    /// <summary>
    /// Block built from two delegates. It refuses added actions and can close only when both
    /// delegates are set; a null delegate makes that direction do nothing.
    /// </summary>
    public class CustomUndoBlock : UndoBlockBase
    {
        public CustomUndoBlock( string name, Action undoAction, Action redoAction )
        {
            this._name = name;
            this._undoAction = undoAction;
            this._redoAction = redoAction;
        }

        public override string Name
        {
            get { return _name; }
        }

        public override bool AllowAddAction
        {
            get { return false; }
        }
        
        protected override void ExecuteUndoAction()
        {
            if( this._undoAction != null )
                this._undoAction();
        }

        protected override void ExecuteRedoAction()
        {
            if( this._redoAction != null )
                this._redoAction();
        }

        public override bool CanClose()
        {
            return this._undoAction != null && this._redoAction != null;
        }

        private readonly string _name;

        private readonly Action _undoAction;

        private readonly Action _redoAction;
    }

    /// <summary>
    /// Block that collects UndoActions and replays them together with shared save sets.
    /// </summary>
    public class UndoBlock : UndoBlockBase
    {
        public UndoBlock(string name)
        {
            _name = name;
            ActionList = new List<UndoAction>();
        }

        private readonly string _name;

        public override string Name
        {
            // An empty name falls back to the first action's name, which is the most recently
            // added one; a null name has no fallback.
            get { return _name == string.Empty && ActionList.Any() ? ActionList.First().Name : _name; }
        }

        private List<UndoAction> ActionList { get; set; }

        internal IEnumerable<UndoAction> UndoActions
        {
            get { return ActionList; }
        }

        /// <summary>
        /// Actions are inserted at the front, so the list stays newest first. Additions are ignored
        /// once the block is no longer Opened.
        /// </summary>
        internal void AddUndoAction(UndoAction action)
        {
            if( State != BlockState.Opened )
                return;

            lock( ActionList )
                ActionList.Insert( 0, action );
        }

        internal void AddUndoActions( IEnumerable<UndoAction> actions )
        {
            if( State != BlockState.Opened )
                return;

            // The sequence is copied before taking the lock. InsertRange keeps the given order at
            // the front: adding [a, b] to [c] gives [a, b, c].
            var arr = actions.ToArray();
            lock( ActionList )
                ActionList.InsertRange( 0, arr );
        }

        /// <summary>
        /// Walks the list newest first. Before each action with EditLastObject false, the current
        /// save set is ended and a new one started. On failure the action cancels its edit, the
        /// current set is cancelled and the exception is rethrown; sets ended earlier stay ended.
        /// </summary>
        protected override void ExecuteUndoAction()
        {
            var saveSet = new ReferenceObjectSaveSet();

            try
            {
                // Вызываем в обратном порядке
                foreach (var action in ActionList)
                {
                    if( !action.EditLastObject )
                    {
                        saveSet.EndChanges();
                        saveSet = new ReferenceObjectSaveSet();
                    }
                    action.BeginEdit(saveSet);

                    try
                    {
                        action.Undo();
                        action.EndEdit();
                    }
                    catch
                    {
                        action.CancelEdit();
                        throw;
                    }
                }

                saveSet.EndChanges();
            }
            catch
            {
                saveSet.CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// Replays actions oldest first through a single save set that is ended once at the end, or
        /// cancelled if any action throws.
        /// </summary>
        protected override void ExecuteRedoAction()
        {
            var saveSet = new ReferenceObjectSaveSet();

            try
            {
                foreach (var action in ActionList.AsEnumerable().Reverse() )
                {
                    action.BeginEdit( saveSet );

                    try
                    {
                        action.Redo();
                        action.EndEdit();
                    }
                    catch
                    {
                        action.CancelEdit();
                        throw;
                    }
                }

                saveSet.EndChanges();
            }
            catch
            {
                saveSet.CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// A block can close only once it holds at least one action.
        /// </summary>
        public override bool CanClose()
        {
            return ActionList.Any();
        }
    }
}
