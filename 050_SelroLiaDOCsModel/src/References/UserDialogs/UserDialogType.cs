/*
 * Class object for a user dialog type, tied to the UserDialogClassTree it was created in.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.UserDialogs
{
    public class UserDialogType : ClassObject
    {
        /// <summary>
        /// The owner is handed to ClassObject; UserDialogClassTree.CreateClassObject passes itself
        /// here.
        /// </summary>
        public UserDialogType(UserDialogClassTree Owner) : base(Owner)
        {
        }
    }
}
