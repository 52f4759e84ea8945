/*
 * Keeps a lazily loaded, lock-guarded list of the signatures of one reference object, and sends
 * every add and clear through the connection's server. Adding builds a data record from the
 * object's id, version and reference, checks it against the signature type, sends it to the
 * server, raises an object-changed event and appends the returned signature only if the list is
 * already loaded. The list is filled on first enumeration, by Load, or asynchronously by
 * LoadAsync; Reload and ReloadAsync always refetch, and a new object gets an empty list with no
 * server call. Update and Delete patch the cached list in place when it exists, and enumeration
 * hands out a snapshot copy taken under the list's lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    public class SignatureCollection : IEnumerable<Signature>
    {
        /// <summary>
        /// Object is assigned before the support check, but the constructor still throws when the
        /// parameter group does not support signatures.
        /// </summary>
        public SignatureCollection(ReferenceObject referenceObject)
        {
            Object = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));

            if (!referenceObject.Reference.ParameterGroup.SupportsSignature)
            {
                throw new ArgumentException("\"SignatureCollection\" constructor: reference object doesn't support signatures");
            }
        }

        public List<SignatureType> Types
        {
            get => Object.Reference.Connection.SignatureTypes;
        }

        public ReferenceObject Object { get; }

        /// <summary>
        /// True once any load has run, even one that produced an empty list; Clear sets it back to
        /// false.
        /// </summary>
        internal bool IsLoaded
        {
            get => _signatureCollection is object;
        }

        /// <summary>
        /// A null user is allowed here and is stored as user id 0 with no user name.
        /// </summary>
        public Signature Add(SignatureType type, UserReferenceObject user)
        {
            return Add(type, user, SignatureState.AddedOnly, string.Empty);
        }

        /// <summary>
        /// With no user, the rights check in Add is skipped and UserId keeps the data record's
        /// default.
        /// </summary>
        public Signature AddAndSign(SignatureType type, string resolution)
        {
            return Add(type, null, SignatureState.UserLocked, resolution, null, null);
        }

        public Signature AddAndSign(SignatureType type, UserReferenceObject user, string resolution)
        {
            return Add(type, user, SignatureState.UserLocked, resolution, null, null);
        }

        public Signature AddAndSign(SignatureType type, UserReferenceObject user, string resolution, byte[] digitalSignature, string signedParameters)
        {
            return Add(type, user, SignatureState.UserLocked, resolution, digitalSignature, signedParameters);
        }

        /// <summary>
        /// The steps run in a fixed order: fill the record, apply the state-specific fields and the
        /// rights check, set the user name, validate, then call the server. Any throw before the
        /// server call leaves both the server and the cache untouched.
        /// </summary>
        private Signature Add(SignatureType type, UserReferenceObject user, SignatureState state, string resolution, byte[] digitalSignature = null, string signedParameters = null)
        {
            var sourceSignature = new Data.Signature()
            {
                ObjectId = Object.SystemFields.Id,
                ObjectVersion = Object.SystemFields.Version,
                ReferenceId = Object.Reference.Id,
                TypeId = type.Id,
                Resolution = resolution,
            };

            // Any state other than the two handled cases leaves State and UserId at the record's
            // defaults.
            switch (state)
            {
                case SignatureState.AddedOnly:
                {
                    sourceSignature.State = Data.SignatureState.None;
                    sourceSignature.UserId = user is object ? user.SystemFields.Id : 0;
                    break;
                }
                case SignatureState.UserLocked:
                {
                    if (user is object)
                    {
                        // Signing for someone else is allowed only when the current client user is
                        // the evretro; otherwise the check throws before anything reaches the
                        // server.
                        if (user._baseObject.Id != Object.Reference.Connection.ClientView.UserId
                            && Object.Reference.Connection.ClientView.GetUser()._baseObject.Guid != User.EvreTro)
                        {
                            throw new InvalidOperationException(string.Format(Strings.Messages.NoRightsToSetSignature, user, this));
                        }

                        sourceSignature.UserId = user._baseObject.Id;
                    }

                    sourceSignature.State = Data.SignatureState.Signed;
                    sourceSignature.DigitalSignature = digitalSignature;
                    sourceSignature.SignedParameters = signedParameters;
                    break;
                }
            }

            if (user is object)
            {
                sourceSignature.UserName = user.FullName;
            }

            // Both validations run after the record is built but before the server call, so a
            // failing type check sends nothing.
            type.ValidateUserAccess(user, state);
            type.ValidateParameterGroupAccess(Object.Reference.ParameterGroup);
            sourceSignature = Object.Reference.Connection.Server.AddSignature(sourceSignature);

            // A null reply from the server means no event is raised and nothing is cached.
            if (sourceSignature is null)
            {
                return null;
            }

            var signature = new Signature(sourceSignature, this);

            var eventArgs = new ObjectSignatureChangedEventArgs(Object, signature)
            {
                OperationType = SignatureOperationType.Add,
            };

            // The event is raised before the signature is appended, so a handler that enumerates a
            // loaded collection at this point does not yet see it.
            Object.Reference.RaiseObjectChanged(eventArgs);

            // The field is read once into a local, so a Clear that nulls it concurrently cannot
            // make the lock or the Add hit null. If the list is not loaded yet, nothing is
            // appended.
            var signatureCollection = _signatureCollection;

            if (signatureCollection is object)
            {
                lock (signatureCollection)
                {
                    signatureCollection.Add(signature);
                }
            }

            return signature;
        }

        /// <summary>
        /// Only administrator or system connections may clear. The cache is dropped before the
        /// server call, so the next enumeration reloads whatever the server returns.
        /// </summary>
        public bool Clear(bool setNotActual)
        {
            if (Object.Reference.Connection.IsAdministrator || Object.Reference.Connection.IsSystem)
            {
                _signatureCollection = null;
                return Object.Reference.Connection.Server.ClearSignatures(Object.Reference.Id, Object.Id, Object.SystemFields.Version, setNotActual);
            }
            else
            {
                throw new InvalidOperationException(Strings.Messages.AdministratorOnlyCanResetSignatures);
            }
        }

        #region Loading

        /// <summary>
        /// Asks for an enumerator and throws it away. Enumeration fills the cache only when it is
        /// empty, so an already loaded collection is not fetched again.
        /// </summary>
        public void Load()
        {
            ((IEnumerable<Signature>)this).GetEnumerator();
        }

        public void Reload()
        {
            ReloadInternalCollection();
        }

        /// <summary>
        /// Returns at once when a list is cached; otherwise it fetches through ReloadAsync.
        /// </summary>
        public async ValueTask LoadAsync(CancellationToken token = default(CancellationToken))
        {
            if (_signatureCollection is object)
            {
                return;
            }

            await ReloadAsync(token).ConfigureAwait(false);
        }

        public async ValueTask ReloadAsync(CancellationToken token = default(CancellationToken))
        {
            if (Object.IsNew)
            {
                _signatureCollection = new List<Signature>();
            }
            else
            {
                var sourceSignatures = await Object.Reference.Connection.Server.GetSignaturesAsync(
                    Object.Reference.Id,
                    Object.Id,
                    Object.SystemFields.Version, token).ConfigureAwait(false);

                // SetSignatures ignores a null result, so on a null reply the earlier cache, which
                // may itself be null, stays in place.
                SetSignatures(sourceSignatures);
            }
        }

        internal void Update(Signature signature)
        {
            var signatureCollection = _signatureCollection;

            if (signatureCollection is null)
            {
                return;
            }

            lock (signatureCollection)
            {
                // Matches on the source record's key rather than on the instance, so a fresh
                // Signature for the same record replaces the old one. A key that is not found is
                // ignored.
                var index = signatureCollection.FindIndex(x => x.SourceSignature.Key == signature.SourceSignature.Key);

                if (index > -1)
                {
                    signatureCollection[index] = signature;
                }
            }
        }

        internal void Delete(Signature signature)
        {
            var signatureCollection = _signatureCollection;

            if (signatureCollection is object)
            {
                lock (signatureCollection)
                {
                    // When the list is not loaded there is nothing to remove, and the call does
                    // nothing.
                    signatureCollection.Remove(signature);
                }
            }
        }

        #endregion


        private List<Signature> _signatureCollection;
        /// <summary>
        /// Filled on the first call to GetSigningReferenceObjectData and never reset in this class,
        /// not even by Reload or Clear.
        /// </summary>
        private byte[] _signingReferenceObjectData;

        public byte[] GetSigningReferenceObjectData()
        {
            return _signingReferenceObjectData ?? (_signingReferenceObjectData = Object.GetSigningReferenceObjectData());
        }

        /// <summary>
        /// A null input keeps the current cache, while an empty one marks the collection as loaded.
        /// For example, zero records give IsLoaded true with no items.
        /// </summary>
        internal void SetSignatures(IReadOnlyList<Data.Signature> signatures)
        {
            if (signatures is null)
            {
                return;
            }

            if (signatures.Count == 0)
            {
                _signatureCollection = new List<Signature>();
            }
            else
            {
                _signatureCollection = signatures.Select(s => new Signature(s, this)).ToList();
            }
        }

        internal List<Signature> LoadInternalCollection()
        {
            // Fetches only when nothing is cached; otherwise it returns the cached list itself,
            // not a copy.
            return _signatureCollection ?? ReloadInternalCollection();
        }

        internal List<Signature> ReloadInternalCollection()
        {
            if (Object.IsNew)
            {
                return _signatureCollection = new List<Signature>();
            }
            else
            {
                var sourceSignatures = Object.Reference.Connection.Server.GetSignatures(
                    Object.Reference.Id,
                    Object.Id,
                    Object.SystemFields.Version);

                // Unlike SetSignatures, a null or empty reply still stores an empty list, so after
                // any synchronous reload the cache is non-null.
                return _signatureCollection = sourceSignatures.IsNullOrEmpty() ? new List<Signature>() :
                    sourceSignatures.Select(s => new Signature(s, this)).ToList();
            }
        }

        IEnumerator<Signature> IEnumerable<Signature>.GetEnumerator()
        {
            LoadInternalCollection();
            // The field is read again after loading, and the null check covers a Clear that ran in
            // between.
            var signatureCollection = _signatureCollection;
            if (signatureCollection is null)
            {
                return Enumerable.Empty<Signature>().GetEnumerator();
            }

            lock (signatureCollection)
            {
                // The copy is taken under the same lock that Add, Update and Delete use, so
                // callers can iterate freely. Changes made after the copy do not show up in it.
                return signatureCollection.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Signature>)this).GetEnumerator();
        }
    }
}
