/*
 * Maps each ReferenceObjectLockState value to its localized display text from the Texts resources.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    public static class ReferenceObjectLockStateExtensions
    {
        public static string GetName(this ReferenceObjectLockState state)
        {
            switch (state)
            {
                case ReferenceObjectLockState.None:
                    return Texts.ReferenceObjectLockStateNone;

                case ReferenceObjectLockState.CheckedOutForAdd:
                    return Texts.ReferenceObjectLockStateCheckedOutForAdd;

                case ReferenceObjectLockState.CheckedOutForEdit:
                    return Texts.ReferenceObjectLockStateCheckedOutForEdit;

                case ReferenceObjectLockState.CheckedOutForDelete:
                    return Texts.ReferenceObjectLockStateCheckedOutForDelete;

                case ReferenceObjectLockState.LockedByCurrentUser:
                    return Texts.ReferenceObjectLockStateLockedByCurrentUser;

                case ReferenceObjectLockState.LockedByOtherUser:
                    return Texts.ReferenceObjectLockStateLockedByOtherUser;

                // Any value outside the six handled cases, such as an integer cast to the enum,
                // throws NotSupportedException carrying the value's string form.
                default:
                    throw new System.NotSupportedException(state.EnumToString());
            }
        }
    }
}
