/*
 * Reference object for the user dialogs reference, with all behaviour inherited from
 * SpecialReferenceObject bound to UserDialogsReference.
 */
namespace SelroLia.DOCs.Model.References.UserDialogs
{
    public class UserDialogObject : SpecialReferenceObject<UserDialogsReference>
    {
        public UserDialogObject(UserDialogsReference reference)
            : base(reference)
        {
        }
    }
}
