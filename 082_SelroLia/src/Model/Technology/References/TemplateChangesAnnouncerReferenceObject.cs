/*
 * Generic base that turns a reference object's lifecycle hooks into events, each raised through
 * two channels. One channel is the public events, typed with the derived class as sender. The
 * other is the explicit IChangesAnnouncer events, with a ReferenceObject sender. Each hook
 * override calls the base first and then raises. Null arguments are replaced with each args type's
 * Empty value before any handler runs.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References
{
    /// <summary>
    /// The raise methods cast this to TDerivedReferenceObject, so a derived class must name itself
    /// as that type argument or raising throws InvalidCastException.
    /// </summary>
    public abstract class TemplateChangesAnnouncerReferenceObject<TDerivedReferenceObject, TReference> : SpecialReferenceObject<TReference>, IChangesAnnouncer<TDerivedReferenceObject>, IChangesAnnouncer where TDerivedReferenceObject : TemplateChangesAnnouncerReferenceObject<TDerivedReferenceObject, TReference>
        where TReference : Reference
    {
        #region Fields and properties

        /// <summary>
        /// Backing delegates for the explicit interface events, kept apart from the public typed
        /// events below.
        /// </summary>
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesBegunAnnouncerEventArgs> changesBegunHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> changesCanceledHander;
        private ChangesAnnouncerEventHandler<ReferenceObject, SavedAnnouncerEventArgs> savedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ParameterChangedAnnouncerEventArgs> parameterChangedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, LinkChangedAnnouncerEventArgs> linkChangedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> deletedHandler;

        /// <summary>
        /// An explicit implementation, so these handlers can only be attached through an
        /// IChangesAnnouncer reference.
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesBegunAnnouncerEventArgs> IChangesAnnouncer.ChangesBegun
        {
            add { changesBegunHandler += value; }
            remove { changesBegunHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> IChangesAnnouncer.ChangesCanceled
        {
            add { changesCanceledHander += value; }
            remove { changesCanceledHander -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, SavedAnnouncerEventArgs> IChangesAnnouncer.Saved
        {
            add { savedHandler += value; }
            remove { savedHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, ParameterChangedAnnouncerEventArgs> IChangesAnnouncer.ParameterChanged
        {
            add { parameterChangedHandler += value; }
            remove { parameterChangedHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, LinkChangedAnnouncerEventArgs> IChangesAnnouncer.LinkChanged
        {
            add { linkChangedHandler += value; }
            remove { linkChangedHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> IChangesAnnouncer.Deleted
        {
            add { deletedHandler += value; }
            remove { deletedHandler -= value; }
        }

        /// <summary>
        /// Typed events, whose sender is the derived object itself.
        /// </summary>
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, ChangesBegunAnnouncerEventArgs> ChangesBegun;
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, ChangesAnnouncerEventArgs> ChangesCanceled;
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, SavedAnnouncerEventArgs> Saved;
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, ParameterChangedAnnouncerEventArgs> ParameterChanged;
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, LinkChangedAnnouncerEventArgs> LinkChanged;
        public event ChangesAnnouncerEventHandler<TDerivedReferenceObject, ChangesAnnouncerEventArgs> Deleted;
        #endregion

        internal TemplateChangesAnnouncerReferenceObject(TReference reference) : base(reference) { }

        /// <summary>
        /// isAdded becomes the args through that type's explicit conversion from bool.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);
            RaiseChangesBegun((ChangesBegunAnnouncerEventArgs)isAdded);
        }

        /// <summary>
        /// isAdded and prototype are not forwarded; handlers receive empty args.
        /// </summary>
        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            base.OnCancelChanges(isAdded, prototype);
            RaiseChangesCanceled();
        }

        /// <summary>
        /// Like OnBeginChanges, the bool is converted into SavedAnnouncerEventArgs.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            RaiseSaved((SavedAnnouncerEventArgs)isAdded);
        }

        /// <summary>
        /// The changed parameter is converted into the args through an explicit conversion from
        /// Parameter.
        /// </summary>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);
            // The old value is not passed on.
            RaiseParameterChanged((ParameterChangedAnnouncerEventArgs)p);
        }

        /// <summary>
        /// The args carry the link plus the added and removed objects.
        /// </summary>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);
            RaiseLinkChanged(new LinkChangedAnnouncerEventArgs(link, addedObject, removedObject));
        }

        #region Invokes

        /// <summary>
        /// Typed subscribers run before the interface subscribers. If a typed handler throws, the
        /// interface handlers are not reached.
        /// </summary>
        protected void RaiseChangesBegun(ChangesBegunAnnouncerEventArgs args = null)
        {
            ChangesBegun?.Invoke((TDerivedReferenceObject)this, args ?? ChangesBegunAnnouncerEventArgs.Empty);
            changesBegunHandler?.Invoke(this, args ?? ChangesBegunAnnouncerEventArgs.Empty);
        }

        protected void RaiseChangesCanceled(ChangesAnnouncerEventArgs args = null)
        {
            ChangesCanceled?.Invoke((TDerivedReferenceObject)this, args ?? ChangesAnnouncerEventArgs.Empty);
            changesCanceledHander?.Invoke(this, args ?? ChangesAnnouncerEventArgs.Empty);
        }

        protected void RaiseSaved(SavedAnnouncerEventArgs args = null)
        {
            Saved?.Invoke((TDerivedReferenceObject)this, args ?? SavedAnnouncerEventArgs.Empty);
            savedHandler?.Invoke(this, args ?? SavedAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// This has no default argument, but a null is still replaced with Empty.
        /// </summary>
        protected void RaiseParameterChanged(ParameterChangedAnnouncerEventArgs args)
        {
            ParameterChanged?.Invoke((TDerivedReferenceObject)this, args ?? ParameterChangedAnnouncerEventArgs.Empty);
            parameterChangedHandler?.Invoke(this, args ?? ParameterChangedAnnouncerEventArgs.Empty);
        }

        protected void RaiseLinkChanged(LinkChangedAnnouncerEventArgs args)
        {
            LinkChanged?.Invoke((TDerivedReferenceObject)this, args ?? LinkChangedAnnouncerEventArgs.Empty);
            linkChangedHandler?.Invoke(this, args ?? LinkChangedAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Same two-channel order as the other raise methods, for deletion.
        /// </summary>
        protected void RaiseDeleted(ChangesAnnouncerEventArgs args = null)
        {
            Deleted?.Invoke((TDerivedReferenceObject)this, args ?? ChangesAnnouncerEventArgs.Empty);
            deletedHandler?.Invoke(this, args ?? ChangesAnnouncerEventArgs.Empty);
        }
        #endregion
    }
}
