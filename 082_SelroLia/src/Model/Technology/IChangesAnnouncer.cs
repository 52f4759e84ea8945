using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology
{
    /// <summary>
    /// Events raised on a catalogue object's changes lifecycle, from opening changes to deletion.
    /// </summary>
    public interface IChangesAnnouncer
    {
        /// <summary>
        /// Событие открытия изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesBegunAnnouncerEventArgs>
            ChangesBegun;

        /// <summary>
        /// Событие отмены изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs>
            ChangesCanceled;

        /// <summary>
        /// Событие сохранения изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, SavedAnnouncerEventArgs>
            Saved;

        /// <summary>
        /// Событие изменения параметра объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ParameterChangedAnnouncerEventArgs>
            ParameterChanged;

        /// <summary>
        /// Событие изменения связи объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, LinkChangedAnnouncerEventArgs>
            LinkChanged;

        /// <summary>
        /// Событие удаления объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs>
            Deleted;
    }

    /// <summary>
    /// Same lifecycle events typed to a specific ReferenceObject subtype, so handlers need no cast.
    /// </summary>
    public interface IChangesAnnouncer<TReferenceObject>
        where TReferenceObject : ReferenceObject
    {
        /// <summary>
        /// Событие открытия изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, ChangesBegunAnnouncerEventArgs>
            ChangesBegun;

        /// <summary>
        /// Событие отмены изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, ChangesAnnouncerEventArgs>
            ChangesCanceled;

        /// <summary>
        /// Событие сохранения изменений объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, SavedAnnouncerEventArgs>
            Saved;

        /// <summary>
        /// Событие изменения параметра объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, ParameterChangedAnnouncerEventArgs>
            ParameterChanged;

        /// <summary>
        /// Событие изменения связи объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, LinkChangedAnnouncerEventArgs>
            LinkChanged;

        /// <summary>
        /// Событие удаления объекта
        /// </summary>
        event ChangesAnnouncerEventHandler<TReferenceObject, ChangesAnnouncerEventArgs>
            Deleted;
    }
}
