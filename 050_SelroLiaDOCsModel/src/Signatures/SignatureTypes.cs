/*
 * Holds the signature types of one connection. They are loaded from the server once, on first
 * enumeration or GetSignatureTypesAsync, and that list is kept for the life of the instance.
 * AddSignatureType creates a type on the server and registers it in the connection cache.
 * GetAccessibleSignatureTypes filters the connection's own type list by a user and that user's
 * parents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    public class SignatureTypes : IEnumerable<SignatureType>
    {
        /// <summary>
        /// Binds to the process-wide gateway connection instead of one passed in.
        /// </summary>
        [Obsolete("Use SignatureTypes(connection)")]
        public SignatureTypes() : this(ServerGateway.Connection)
        {
        }

        public SignatureTypes(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ServerConnection Connection { get; }

        /// <summary>
        /// Needs the configuration licence. The server returns the new key, and a null key makes
        /// the method return null without caching anything. The new type is registered in the
        /// connection cache but is not added to this instance's loaded list.
        /// </summary>
        public SignatureType AddSignatureType(string name, string description)
        {
            if (!Connection.HasLicense(LicenseFunction.Configuration))
            {
                throw new InvalidOperationException(Strings.Messages.NoLicenseToEditSignatures);
            }

            var sourceSignatureType = new Data.SignatureType()
            {
                Name = name,
                Description = description,
            };
            sourceSignatureType.Key = Connection.Server.AddSignatureType(sourceSignatureType); // Добавляем подпись, в объекте sourceSignatureType появится назначенный ей ID.

            SignatureType signatureType = null;

            if (sourceSignatureType.Key is object)
            {
                signatureType = new SignatureType(this, sourceSignatureType); // Создаем DOCs-объект SignatureType
                Connection.Data.AddSignatureType(signatureType);
            }

            return signatureType;
        }

        /// <summary>
        /// Filled by whichever loader runs first, the synchronous or the asynchronous one; a null
        /// server result becomes an empty list. No method here clears it.
        /// </summary>
        private List<SignatureType> _signatureTypeCollection;

        #region Loading

        public async ValueTask<List<SignatureType>> GetSignatureTypesAsync(CancellationToken token = default(CancellationToken))
        {
            if (_signatureTypeCollection is null)
            {
                var collection = await Connection.Server.GetSignatureTypesAsync(token).ConfigureAwait(false);

                if (collection is null)
                {
                    _signatureTypeCollection = new List<SignatureType>();
                }
                else
                {
                    var result = new List<SignatureType>(collection.Count);

                    foreach (var sourceSignatureType in collection)
                    {
                        result.Add(new SignatureType(this, sourceSignatureType));
                    }

                    _signatureTypeCollection = result;
                }
            }

            // Returns a copy, so callers may change the returned list without affecting the cached
            // one.
            return _signatureTypeCollection.ToList();
        }

        /// <summary>
        /// Collects the guids of the user and all parents. A ListOnly type is kept when one of
        /// those guids is listed; a type of any other access kind is kept only when none is listed.
        /// For example, a non-ListOnly type that lists the user's parent is left out.
        /// </summary>
        public List<SignatureType> GetAccessibleSignatureTypes(User user)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var result = Connection.SignatureTypes;

            // An empty result is returned as the connection's own list object, not as a copy.
            if (result.Count == 0)
            {
                return result;
            }

            var parents = user.Parents.RecursiveLoad();
            parents.Add(user);
            var userAndParentsGuids = parents.Select(u => u.Guid).ToArray();

            return result.Where(st =>
            {
                var inListUser = st.SourceSignatureType.UsersList.Intersect(userAndParentsGuids).Any();
                var accessAllowed = st.SourceSignatureType.UsersAccessType == Data.ItemListUseType.ListOnly;

                return accessAllowed && inListUser || !accessAllowed && !inListUser;
            }).ToList();
        }

        /// <summary>
        /// Enumerates the cached list itself, unlike GetSignatureTypesAsync, which hands out a
        /// copy.
        /// </summary>
        public IEnumerator<SignatureType> GetEnumerator()
        {
            if (_signatureTypeCollection is null)
            {
                var collection = Connection.Server.GetSignatureTypes();

                if (collection is null)
                {
                    _signatureTypeCollection = new List<SignatureType>();
                }
                else
                {
                    var list = new List<SignatureType>(collection.Count);

                    foreach (var sourceSignatureType in collection)
                    {
                        list.Add(new SignatureType(this, sourceSignatureType));
                    }

                    _signatureTypeCollection = list;
                }
            }

            return _signatureTypeCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
