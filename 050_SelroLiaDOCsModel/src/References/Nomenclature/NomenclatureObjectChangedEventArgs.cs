/*
 * Carries the Guid of a changed nomenclature object with flags for modified or deleted, where the
 * public constructor always leaves IsDeleted false.
 */
using System;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class NomenclatureObjectChangedEventArgs : EventArgs
    {
        internal NomenclatureObjectChangedEventArgs(Guid guid, bool isModified)
        {
            Guid = guid;
            IsModified = isModified;
        }

        public Guid Guid { get; private set; }

        public bool IsModified { get; private set; }

        public bool IsDeleted { get; private set; }

        /// <summary>
        /// The only way to get IsDeleted true; IsModified is passed as false.
        /// </summary>
        internal static NomenclatureObjectChangedEventArgs CreateDeletedEventArgs(Guid guid)
        {
            return new NomenclatureObjectChangedEventArgs(guid, false)
            {
                IsDeleted = true
            };
        }
    }
}
