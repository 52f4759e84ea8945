/*
 * Wraps one signature type record from the server. Name, description and the user access list are
 * read and written on the local record and sent back only by Edit. ValidateUserAccess decides
 * whether a user may sign with the type, and ValidateParameterGroupAccess decides whether a
 * reference's parameter group offers it. The static Find methods look in the connection's cache
 * first; on a miss they fetch from the server and add the result to that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    public class SignatureType : GuidDomainObject
    {
        /// <summary>
        /// Used for types loaded through a SignatureTypes collection. The other constructor leaves
        /// Types null, as for types created by Find.
        /// </summary>
        internal SignatureType(SignatureTypes types, Data.SignatureType sourceSignatureType) :
            this(types.Connection, sourceSignatureType)
        {
            Types = types;
        }

        internal SignatureType(ServerConnection connection, Data.SignatureType sourceSignatureType)
        {
            Connection = connection;
            SourceSignatureType = sourceSignatureType;
        }

        public SignatureTypes Types { get; }
        public ServerConnection Connection { get; }

        internal Data.SignatureType SourceSignatureType { get; }

        public override int Id
        {
            get => SourceSignatureType.Key.Id;
        }

        public override Guid Guid
        {
            get => SourceSignatureType.Key.Guid;
        }

        public string Name
        {
            get => SourceSignatureType.Name;
            set => SourceSignatureType.Name = value;
        }

        public string Description
        {
            get => SourceSignatureType.Description;
            set => SourceSignatureType.Description = value;
        }

        /// <summary>
        /// Converts between the configuration enum and the data enum by cast, so both enums must
        /// keep the same underlying values.
        /// </summary>
        public Configuration.ItemListUseType UsersAccessType
        {
            get => (Configuration.ItemListUseType)SourceSignatureType.UsersAccessType;
            set => SourceSignatureType.UsersAccessType = (Data.ItemListUseType)value;
        }

        /// <summary>
        /// Looks up the stored guids among users and drops any result that is not a
        /// UserReferenceObject.
        /// </summary>
        public List<UserReferenceObject> GetAccessUsers()
        {
            return Connection.References.Users.Find(SourceSignatureType.UsersList).OfType<UserReferenceObject>().ToList();
        }

        /// <summary>
        /// Replaces the whole stored guid list and skips null entries; a null sequence throws from
        /// LINQ. Nothing reaches the server until Edit.
        /// </summary>
        public void SetAccessUsers(IEnumerable<UserReferenceObject> users)
        {
            SourceSignatureType.UsersList = users.Where(u => u is object).Select(u => u.Guid).ToList();
        }

        /// <summary>
        /// A null user passes for AddedOnly; for any other state the current client user is checked
        /// instead. Each listed entry is looked up and expanded to its internal users, so a user
        /// counts as listed when found under any entry. Unless the access type is Exclude, being
        /// listed grants access; with Exclude, being listed denies it. For example, a listed user
        /// on an Exclude type gets false, or an InvalidOperationException when throwException is
        /// true.
        /// </summary>
        public bool ValidateUserAccess(UserReferenceObject user, SignatureState state, bool throwException = true)
        {
            if (user is null)
            {
                if (state == SignatureState.AddedOnly)
                {
                    return true;
                }

                user = Connection.ClientView.GetUser();
            }

            bool contains = SourceSignatureType.UsersList.Any(item => user.Reference.Find(item).GetAllInternalUsers(false).Contains(user));
            bool result = (SourceSignatureType.UsersAccessType != ItemListUseType.Exclude) == contains;

            if (!result && throwException)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.NoRightsToSetSignature, user, this));
            }

            return result;
        }

        /// <summary>
        /// The type must be among the group's signature types. The error text differs for a
        /// reference-level group and an objects-list group.
        /// </summary>
        public bool ValidateParameterGroupAccess(ParameterGroup group, bool throwException = true)
        {
            bool result = group.SignatureTypes.Contains(this);

            if (!result && throwException)
            {
                throw new InvalidOperationException(string.Format(group.IsReference ? Strings.Messages.SignatureTypeNotAccessibleForReference :
                    Strings.Messages.SignatureTypeNotAccessibleForObjectsList, group.Name, Name));
            }

            return result;
        }

        /// <summary>
        /// Asks the server on every read; the answer is not cached.
        /// </summary>
        public bool IsSignatureTypeInUse
        {
            get => Connection.Server.IsSignatureTypeInUse(Id);
        }

        /// <summary>
        /// Edit and Delete both need the configuration licence and throw before any server call
        /// without it. Edit sends the locally changed record.
        /// </summary>
        public bool Edit()
        {
            if (!Connection.HasLicense(LicenseFunction.Configuration))
            {
                throw new InvalidOperationException(Strings.Messages.NoLicenseToEditSignatures);
            }

            return Connection.Server.EditSignatureType(SourceSignatureType);
        }

        public bool Delete()
        {
            if (!Connection.HasLicense(LicenseFunction.Configuration))
            {
                throw new InvalidOperationException(Strings.Messages.NoLicenseToEditSignatures);
            }

            return Connection.Server.DelSignatureType(Id);
        }

        /// <summary>
        /// Returns null when neither the cache nor the server knows the id. A miss is not cached,
        /// so repeated lookups reach the server each time.
        /// </summary>
        public static SignatureType Find(ServerConnection connection, int id)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var result = connection.Data.GetSignatureType(id);

            if (result is null)
            {
                var sourceSignatureType = connection.Server.GetSignatureType(new GuidKey(id));

                if (sourceSignatureType is object)
                {
                    result = new SignatureType(connection, sourceSignatureType);
                    connection.Data.AddSignatureType(result);
                }
            }

            return result;
        }

        public static SignatureType Find(ServerConnection connection, Guid guid)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var result = connection.Data.GetSignatureType(guid);

            if (result is null)
            {
                var sourceSignatureType = connection.Server.GetSignatureType(new GuidKey(guid));

                if (sourceSignatureType is object)
                {
                    result = new SignatureType(connection, sourceSignatureType);
                    connection.Data.AddSignatureType(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Blank names return null without touching the cache or the server. Otherwise the lookup
        /// follows the same cache-then-server path as the id and guid overloads.
        /// </summary>
        public static SignatureType Find(ServerConnection connection, string name)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var result = connection.Data.GetSignatureType(name);

            if (result is null)
            {
                var sourceSignatureType = connection.Server.FindSignatureType(name);

                if (sourceSignatureType is object)
                {
                    result = new SignatureType(connection, sourceSignatureType);
                    connection.Data.AddSignatureType(result);
                }
            }

            return result;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
