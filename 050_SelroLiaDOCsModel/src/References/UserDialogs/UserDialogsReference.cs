using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.UserDialogs
{
    /// <summary>
    /// The dialogs configured in the project: each class is a dialog, each object the values one
    /// user last entered in it (the object the user created).
    /// </summary>
    public class UserDialogsReference : SpecialReference<UserDialogObject>
    {
        private UserDialogsReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public UserDialogsReference(ServerConnection connection)
            : base(connection, SystemParameterGroups.UserDialogs)
        {
        }

        public new UserDialogClassTree Classes => (UserDialogClassTree)base.Classes;

        protected override UserDialogObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new UserDialogObject(this);
        }

        /// <summary>
        /// The user's object of the dialog named by <paramref name="userDialogType"/> (a class name
        /// or guid); a new, unsaved object when the user has none yet.
        /// </summary>
        public UserDialogObject Find(User user, string userDialogType)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            var dialogClass = (Guid.TryParse(userDialogType, out var classGuid) ? Classes.Find(classGuid) : Classes.Find(userDialogType))
                ?? throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ClassObjectNotFoundError, userDialogType), nameof(userDialogType));

            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup[SystemParameterType.Class], ComparisonOperator.Equal, dialogClass);
                filter.Terms.AddTerm(ParameterGroup[SystemParameterType.Author], ComparisonOperator.Equal, user.SystemFields.Id);

                var userDialog = Find(filter).OfType<UserDialogObject>().FirstOrDefault();
                if (userDialog != null)
                    return userDialog;
            }

            return CreateReferenceObject(dialogClass);
        }

        internal class Factory : SpecialReferenceFactory<UserDialogsReference, UserDialogClassTree>
        {
            public override UserDialogsReference CreateReference(ParameterGroup masterGroup)
            {
                return new UserDialogsReference(masterGroup);
            }

            public override UserDialogClassTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new UserDialogClassTree(masterGroup);
            }
        }
    }
}
