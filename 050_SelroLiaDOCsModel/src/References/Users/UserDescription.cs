/*
 * Holds the directory attributes of one user, identified by Sid and login, and applies them to
 * User objects. HasNeedModify compares each attribute with a user's parameters to decide whether
 * an update is needed. Create makes a new employee under an ActiveDirectoryUsersGroup, and Update
 * opens an existing user for editing. Both finish in UpdateCore, which writes every attribute and
 * ends the edit.
 */
using System;
using SelroLia.DOCs.Model.References.Users.ActiveDirectory;

namespace SelroLia.DOCs.Model.References.Users
{
    public sealed class UserDescription
    {
        /// <summary>
        /// These fields may hold null, but their getters return an empty string instead, so
        /// comparisons and writes never see null.
        /// </summary>
        private string _firstName;
        private string _lastName;
        private string _shortName;
        private string _email;
        private string _businessPhone;
        private string _internalPhone;
        private string _homePhone;
        private string _mobilePhone;

        public UserDescription(string sid, string login)
        {
            // Whitespace-only values count as missing and throw ArgumentNullException.
            if (string.IsNullOrWhiteSpace(sid))
                throw new ArgumentNullException(nameof(sid));
            if (string.IsNullOrWhiteSpace(login))
                throw new ArgumentNullException(nameof(login));

            Sid = sid;
            Login = login;
        }

        public string Sid { get; }
        public string Login { get; }
        public string FirstName { get => _firstName ?? string.Empty; set => _firstName = value; }
        public string LastName { get => _lastName ?? string.Empty; set => _lastName = value; }
        public string ShortName { get => _shortName ?? string.Empty; set => _shortName = value; }
        public string EMail { get => _email ?? string.Empty; set => _email = value; }
        public string BusinessPhone { get => _businessPhone ?? string.Empty; set => _businessPhone = value; }
        public string InternalPhone { get => _internalPhone ?? string.Empty; set => _internalPhone = value; }
        public string HomePhone { get => _homePhone ?? string.Empty; set => _homePhone = value; }
        public string MobilePhone { get => _mobilePhone ?? string.Empty; set => _mobilePhone = value; }

        internal bool HasNeedModify(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            // A different Sid is an error, not a difference: the description must belong to this
            // user.
            if (user.Sid != Sid)
                throw new InvalidOperationException(nameof(Sid));

            // Returns true at the first differing attribute; Sid, SidOnly and Sex are not
            // compared.
            if (user.Login != Login)
                return true;
            if (user.FirstName != FirstName)
                return true;
            if (user.LastName != LastName)
                return true;
            if (user.ShortName != ShortName)
                return true;
            if (user.Email != EMail)
                return true;
            if (user.BusinessPhone != BusinessPhone)
                return true;
            if (user.InternalPhone != InternalPhone)
                return true;
            if (user.HomePhone != HomePhone)
                return true;
            if (user.MobilePhone != MobilePhone)
                return true;
            return false;
        }

        internal User Create(ActiveDirectoryUsersGroup parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            var reference = parent.Reference;
            // The new user gets the employee class under the group. SidOnly is set to true and Sex
            // to -1.
            var user = (User)reference.CreateReferenceObject(parent, reference.Classes.EmployerType);
            user.Sid.Value = Sid;
            user.SidOnly.Value = true;
            user.Sex.Value = -1;
            UpdateCore(user);
            return user;
        }

        internal void Update(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (user.Sid != Sid)
                throw new InvalidOperationException(nameof(Sid));

            // BeginChanges(false) opens the edit and UpdateCore closes it with EndChanges.
            // UpdateCore therefore expects an object already being edited, as the newly created
            // object in Create is.
            user.BeginChanges(false);
            UpdateCore(user);
        }

        /// <summary>
        /// Overwrites every attribute, including empty ones, then commits with EndChanges.
        /// </summary>
        internal void UpdateCore(User user)
        {
            user.Login.Value = Login;
            user.FirstName.Value = FirstName;
            user.LastName.Value = LastName;
            user.ShortName.Value = ShortName;
            user.Email.Value = EMail;
            user.BusinessPhone.Value = BusinessPhone;
            user.InternalPhone.Value = InternalPhone;
            user.HomePhone.Value = HomePhone;
            user.MobilePhone.Value = MobilePhone;
            user.EndChanges();
        }

        public override string ToString()
        {
            // Shown by its login.
            return Login;
        }

    }
}
