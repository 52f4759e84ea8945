/*
 * Carries one change to a reference-object link: the changed link info, the object added and the
 * object removed. A shared empty instance is built through the base class's empty flag. Equality
 * combines the base check with comparisons of all three values, and the hash mixes the same three
 * values with the runtime type.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.Model.Technology
{
    /// <summary>
    /// Сообщение об изменении информации о ссылках на объекты справочников
    /// </summary>
    public class LinkChangedAnnouncerEventArgs : ChangesAnnouncerEventArgs
    {
        #region Static Members

        /// <summary>
        /// Backing field for Empty; stays null until Empty is first read, then holds the one
        /// instance it returns.
        /// </summary>
        private static LinkChangedAnnouncerEventArgs _empty;

        #endregion

        #region Fields

        /// <summary>
        /// Изменённая информация о связи
        /// </summary>
        public LinkInfo ChangedLinkInfo { get; private set; }

        /// <summary>
        /// Объект, который был добавлен
        /// </summary>
        public ReferenceObject AddedObject { get; private set; }

        /// <summary>
        /// Объект, который был удалён
        /// </summary>
        public ReferenceObject RemovedObject { get; private set; }

        #endregion

        #region Constructors

        public LinkChangedAnnouncerEventArgs(LinkInfo changedLinkInfo, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            ChangedLinkInfo = changedLinkInfo;
            AddedObject = addedObject;
            RemovedObject = removedObject;
        }

        /// <summary>
        /// Used only by Empty; passes isEmpty: true to the base and leaves all three values null.
        /// </summary>
        private LinkChangedAnnouncerEventArgs() : base(isEmpty: true)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Пустое сообщение
        /// </summary>
        public new static LinkChangedAnnouncerEventArgs Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new LinkChangedAnnouncerEventArgs();
                }

                return _empty;
            }
        }

        #endregion

        #region Instance Members

        public override bool Equals(object obj)
        {
            // base.Equals runs first, so the casts below are reached only after the base check has
            // passed; each value is then compared with the == operator of its type.
            return base.Equals(obj)
                && ((LinkChangedAnnouncerEventArgs)obj).ChangedLinkInfo == ChangedLinkInfo
                && ((LinkChangedAnnouncerEventArgs)obj).AddedObject    == AddedObject
                && ((LinkChangedAnnouncerEventArgs)obj).RemovedObject  == RemovedObject;
        }

        public override int GetHashCode()
        {
            // A null value contributes a fixed constant (1, 2 or 4) instead; since
            // Int32.GetHashCode returns the value itself, all three null gives 1 ^ 2 ^ 4 = 7, then
            // XORed with the type's hash.
            return (ChangedLinkInfo != null ? ChangedLinkInfo.GetHashCode() : 1.GetHashCode())
                ^  (AddedObject    != null ? AddedObject.GetHashCode()    : 2.GetHashCode())
                ^  (RemovedObject  != null ? RemovedObject.GetHashCode()  : 4.GetHashCode())
                ^  GetType().GetHashCode();
        }

        #endregion
    }
}
