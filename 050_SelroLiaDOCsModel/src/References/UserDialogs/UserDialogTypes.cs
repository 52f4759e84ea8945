/*
 * Holds fixed guids that identify two base user dialog classes, for lookups by guid elsewhere.
 */
using System;

namespace SelroLia.DOCs.Model.References.UserDialogs
{
    public static class UserDialogTypes
    {
        /// <summary>
        /// Compared against class guids in user dialog class trees; the value must stay the same
        /// for data already stored under it.
        /// </summary>
        public static readonly Guid AbstractUserDialog = new Guid("6a1d61b7-8253-4f90-8cc8-ca3e63f2fa89");
        public static readonly Guid AbstractUserPanel = new Guid("CB1341AF-2BC8-43D8-84B7-CB7DD07FEF66");
    }
}
