/*
 * Supplies the class tree for user dialogs, which builds a UserDialogType for each class it
 * creates. The tree is built from a ParameterGroup passed through to SpecialClassTree. The base
 * tree calls CreateClassObject when it needs a class object, and every object it gets back is
 * bound to this tree as its owner.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.UserDialogs
{
    /// <summary>
    /// Typed SpecialClassTree whose class objects are UserDialogType; all lookup and loading
    /// behaviour comes from the base.
    /// </summary>
    public class UserDialogClassTree : SpecialClassTree<UserDialogType>
    {
        public UserDialogClassTree(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Every class object is built the same way, with this tree passed as owner so the new
        /// UserDialogType belongs to it.
        /// </summary>
        protected override UserDialogType CreateClassObject(Guid classGuid)
        {
            return new UserDialogType(this);
        }
    }
}
