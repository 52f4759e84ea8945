/*
 * Event data marking an object as added, deleted or modified. The flags can only be set inside
 * this assembly.
 */
using System;

namespace SelroLia.DOCs.Model.Types
{
    public class ObjectChangedArgs : EventArgs
    {
        #region Свойства

        public bool IsAdded
        {
            get;
            internal set;
        }

        public bool IsDeleted
        {
            get;
            internal set;
        }

        public bool IsModified
        {
            get;
            internal set;
        }

        #endregion
    }
}
