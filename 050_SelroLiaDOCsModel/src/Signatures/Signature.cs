/*
 * Wraps one stored signature record of an object and exposes its type, signer, state, date and
 * resolution, together with operations that push changes to the server. Edit, UpdateDate and
 * Update share one pattern: they check the signer's and the parameter group's access through the
 * signature type, send the record to the server, and replace the local record with the one
 * returned. They then update the owning collection and raise an object-changed event; on
 * InvalidOperationException they reload the record from the server and rethrow. Digital signatures
 * are detached CMS blobs over the bytes DigitalSignatureContent builds from SignedParameters, so
 * verification rebuilds those bytes from the object's current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.ObjectSets;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Signatures
{
    /// <summary>
    /// Id is the record key, and Signatures.Object is the signed reference object through which the
    /// connection, server and settings are reached.
    /// </summary>
    public class Signature : DomainObject
    {
        internal Signature(Data.Signature sourceSignature, SignatureCollection signatures)
        {
            SourceSignature = sourceSignature;
            Signatures = signatures;
        }

        /// <summary>
        /// Replaced as a whole after each successful server call and during error recovery; every
        /// property reads whichever record is current.
        /// </summary>
        internal Data.Signature SourceSignature { get; private set; }

        public List<SignatureType> SignatureTypeCollection => Signatures.Types;

        public SignatureCollection Signatures { get; }

        public override int Id => SourceSignature.Key;

        public int TypeId => SourceSignature.TypeId;

        /// <summary>
        /// Resolved by TypeId on each read. The setter stores only the id, with 0 for null, so the
        /// next read returns whatever type has that id.
        /// </summary>
        public SignatureType SignatureObjectType
        {
            get
            {
                return SignatureType.Find(Signatures.Object.Reference.Connection, SourceSignature.TypeId);
            }
            set
            {
                SourceSignature.TypeId = value != null ? value.Id : 0;
            }
        }
        public UserReferenceObject UserObject
        {
            get
            {
                return Signatures.Object.Reference.Connection.References.Users.Find(SourceSignature.UserId);
            }
        }
        /// <summary>
        /// Maps between the stored and public state: None reads as AddedOnly, while Signed and any
        /// other stored value read as UserLocked. The setter ignores values other than AddedOnly
        /// and UserLocked.
        /// </summary>
        public SignatureState State
        {
            get
            {
                switch (SourceSignature.State)
                {
                    case Data.SignatureState.None:
                        return SignatureState.AddedOnly;
                    case Data.SignatureState.Signed:
                        return SignatureState.UserLocked;
                    default:
                        return SignatureState.UserLocked;
                }
            }
            set
            {
                switch (value)
                {
                    case SignatureState.AddedOnly:
                        SourceSignature.State = Data.SignatureState.None;
                        break;
                    case SignatureState.UserLocked:
                        SourceSignature.State = Data.SignatureState.Signed;
                        break;
                }
            }
        }
        /// <summary>
        /// Setting the id also refreshes the stored display name from the user directory so
        /// UserName matches the new signer; an id with no user found gives an empty name.
        /// </summary>
        public int UserId
        {
            get
            {
                return SourceSignature.UserId;
            }
            set
            {
                SourceSignature.UserId = value;
                var requiredUser = UserObject;
                SourceSignature.UserName = requiredUser != null ? (string)requiredUser.FullName : string.Empty;
            }
        }

        public string UserName => SourceSignature.UserName;

        public string OnBehalfOfName => SourceSignature.OnBehalfOfName;

        /// <summary>
        /// Only a signed (UserLocked) signature reports a date; an added-only one returns null
        /// whatever the record holds.
        /// </summary>
        public DateTime? SignatureDate
        {
            get
            {
                if(State == SignatureState.UserLocked)
                {
                    return SourceSignature.Date;
                }
                return null;
            }
        }

        public string Resolution
        {
            get
            {
                return SourceSignature.Resolution;
            }
            set
            {
                SourceSignature.Resolution = value;
            }
        }

        public bool Actual => SourceSignature.Actual;

        public byte[] DigitalSignature
        {
            get
            {
                return SourceSignature.DigitalSignature;
            }
            set
            {
                SourceSignature.DigitalSignature = value;
            }
        }

        public string SignedParameters
        {
            get
            {
                return SourceSignature.SignedParameters;
            }
            set
            {
                SourceSignature.SignedParameters = value;
            }
        }

        /// <summary>
        /// True for any non-null blob, including an empty array; validity is checked only by
        /// ValidateDigitalSignature.
        /// </summary>
        public bool HasDigitalSignature => DigitalSignature != null;

        /// <summary>
        /// Written only by ValidateDigitalSignature, which clears it on each call and sets it when
        /// verification fails.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Saves the record through the server. Returns false without a server call when another
        /// actual signature of the same type and user exists, and false when the server returns
        /// null; in both cases the local record is unchanged.
        /// </summary>
        public bool Edit()
        {
            try
            {
                SignatureObjectType.ValidateUserAccess(UserObject, State);
                SignatureObjectType.ValidateParameterGroupAccess(Signatures.Object.Reference.ParameterGroup);

                var nonActualSignatureWithTheSameTypeAndUser = Signatures.FirstOrDefault(signature => signature.Id != Id && signature.TypeId == TypeId && signature.UserId == UserId && signature.Actual == true);
                if (nonActualSignatureWithTheSameTypeAndUser != null)
                {
                    return false;
                }
                
                // An added-only signature carries no resolution, so any text is cleared before
                // saving.
                if (State == SignatureState.AddedOnly)
                {
                    Resolution = string.Empty;
                }

                var signature = Signatures.Object.Reference.Connection.Server.EditSignature(SourceSignature, null);
                if (signature == null)
                {
                    return false;
                }

                SourceSignature = signature;
            }
            catch (InvalidOperationException)
            {
                // The server's current copy replaces the local record before the error propagates.
                // If that key no longer comes back, the record becomes FirstOrDefault's default.
                var signatures = Signatures.Object.Reference.Connection.Server.GetSignatures(SourceSignature.ReferenceId, SourceSignature.ObjectId, SourceSignature.ObjectVersion);
                SourceSignature = signatures.FirstOrDefault(s => s.Key == SourceSignature.Key);
                throw;
            }

            // The collection is updated before the event is raised, so handlers find the new
            // record in Signatures.
            Signatures.Update(this);
            Signatures.Object.Reference.RaiseObjectChanged(new ObjectSignatureChangedEventArgs(Signatures.Object, this) { OperationType = SignatureOperationType.Edit });

            return true;
        }

        /// <summary>
        /// Same flow as Edit without the duplicate check or resolution clearing; the server is
        /// asked to refresh the signature date.
        /// </summary>
        public bool UpdateDate()
        {
            try
            {
                SignatureObjectType.ValidateUserAccess(UserObject, State);
                SignatureObjectType.ValidateParameterGroupAccess(Signatures.Object.Reference.ParameterGroup);

                var signature = Signatures.Object.Reference.Connection.Server.UpdateDateOfSignature(SourceSignature, null);
                if (signature == null)
                {
                    return false;
                }

                SourceSignature = signature;
            }
            catch (InvalidOperationException)
            {
                var signatures = Signatures.Object.Reference.Connection.Server.GetSignatures(SourceSignature.ReferenceId, SourceSignature.ObjectId, SourceSignature.ObjectVersion);
                SourceSignature = signatures.FirstOrDefault(s => s.Key == SourceSignature.Key);
                throw;
            }

            Signatures.Update(this);
            Signatures.Object.Reference.RaiseObjectChanged(new ObjectSignatureChangedEventArgs(Signatures.Object, this) { OperationType = SignatureOperationType.UpdateDate });

            return true;
        }

        /// <summary>
        /// Same flow as UpdateDate, but the server is asked to create a new version of the
        /// signature.
        /// </summary>
        public bool Update()
        {
            try
            {
                SignatureObjectType.ValidateUserAccess(UserObject, State);
                SignatureObjectType.ValidateParameterGroupAccess(Signatures.Object.Reference.ParameterGroup);

                var signature = Signatures.Object.Reference.Connection.Server.CreateNewVersionOfSignature(SourceSignature, null);
                if (signature == null)
                {
                    return false;
                }

                SourceSignature = signature;
            }
            catch (InvalidOperationException)
            {
                var signatures = Signatures.Object.Reference.Connection.Server.GetSignatures(SourceSignature.ReferenceId, SourceSignature.ObjectId, SourceSignature.ObjectVersion);
                SourceSignature = signatures.FirstOrDefault(s => s.Key == SourceSignature.Key);
                throw;
            }

            Signatures.Update(this);
            Signatures.Object.Reference.RaiseObjectChanged(new ObjectSignatureChangedEventArgs(Signatures.Object, this) { OperationType = SignatureOperationType.Update });

            return true;
        }

        /// <summary>
        /// The design-context check comes first. After it, an added-only signature may always be
        /// deleted, while a signed one needs an administrator or system connection.
        /// </summary>
        public bool CanDelete =>
            ValidateDesignContextIfNeed() &&
            (State == SignatureState.AddedOnly ||
            Signatures.Object.Reference.Connection.IsAdministrator ||
            Signatures.Object.Reference.Connection.IsSystem);

        /// <summary>
        /// Only the signer of a signed record qualifies; added-only records never do.
        /// </summary>
        public bool CanUpdate =>
            State == SignatureState.UserLocked &&
            UserId == Signatures.Object.Reference.Connection.ClientView.UserId;

        /// <summary>
        /// Deletes only when CanDelete holds and the server confirms. The event is raised while the
        /// signature is still in the collection, and it is removed afterwards.
        /// </summary>
        public bool Delete()
        {
            bool result = false;

            if (CanDelete)
            {
                result = Signatures.Object.Reference.Connection.Server.DelSignature(SourceSignature, null);
            }

            if (result)
            {
                Signatures.Object.Reference.RaiseObjectChanged(new ObjectSignatureChangedEventArgs(Signatures.Object, this) { OperationType = SignatureOperationType.Delete });
                Signatures.Delete(this);
            }

            return result;
        }

        /// <summary>
        /// Returns one value per printable field. User-based fields fall back to an empty string,
        /// or null for the image, when the signer is not a User, and unlisted parameters give null.
        /// </summary>
        public object this[SignatureParameter parameter]
        {
            get
            {
                switch (parameter)
                {
                    case SignatureParameter.LastName:
                        {
                            var user = UserObject as User;
                            if (user != null)
                            {
                                return user.LastName.Value;
                            }

                            return string.Empty;
                        }

                    case SignatureParameter.ShortName:
                        {
                            var user = UserObject as User;
                            if (user != null)
                            {
                                return user.ShortName.Value;
                            }

                            return string.Empty;
                        }

                    case SignatureParameter.Date:
                        return SignatureDate.HasValue ? SignatureDate.Value : (DateTime?)null;

                    case SignatureParameter.Resolution:
                        return Resolution ?? string.Empty;

                    case SignatureParameter.SignatureImage:
                        return (UserObject as User)?.Signature.Value;

                    case SignatureParameter.Type:
                        return SignatureObjectType == null ? string.Empty : SignatureObjectType.Name;

                    case SignatureParameter.IsSet:
                        return State == SignatureState.UserLocked;

                    case SignatureParameter.User:
                        return UserObject as User;

                    case SignatureParameter.IsActual:
                        return Actual;
                }

                return null;
            }
        }

        public override string ToString()
        {
            var type = SignatureObjectType;
            if (type != null)
            {
                return type.Name;
            }

            return base.ToString();
        }

        /// <summary>
        /// Returns null when there is no blob. Returns false when SignedParameters parses to
        /// nothing, or when the signature does not match the rebuilt data, and sets ErrorMessage
        /// only in the second case. Because the data is rebuilt from current values, a change to
        /// any signed value since signing gives false.
        /// </summary>
        public bool? ValidateDigitalSignature()
        {
            ErrorMessage = null;
            if (!HasDigitalSignature)
            {
                return null;
            }

            var parameters = DigitalSignatureContent.Parse(SignedParameters);
            if (parameters.Count == 0)
            {
                return false;
            }

            var dataForSigning = new DigitalSignatureContent(Signatures.Object)
            {
                Parameters = parameters.ToArray(),
            }.GetData();

            // Only CryptographicException becomes false; other exceptions propagate.
            try
            {
                CheckSignature(dataForSigning);
                return true;
            }
            catch (CryptographicException)
            {
                ErrorMessage = Strings.Messages.SignedObjectChanged;
                return false;
            }
        }

        /// <summary>
        /// Caches the ", "-joined names on the first call; later calls return that cache even after
        /// SignedParameters changes.
        /// </summary>
        public string FindParametersNames()
        {
            if (_signedParametersNames != null)
            {
                return _signedParametersNames;
            }

            var parameterNames = GetParsedSignedParameters();
            _signedParametersNames = parameterNames.IsNullOrEmpty() ? string.Empty : string.Join(", ", parameterNames);

            return _signedParametersNames;
        }

        /// <summary>
        /// Builds display names: entries that parse as paths show the path's text, others appear
        /// verbatim. The cache is set to an empty list before the emptiness checks, so after an
        /// early return later calls get that empty cache.
        /// </summary>
        public List<string> GetParsedSignedParameters()
        {
            if (_parsedSignedParameters != null)
            {
                return _parsedSignedParameters;
            }

            _parsedSignedParameters = new List<string>();
            if (string.IsNullOrEmpty(SignedParameters))
            {
                return new List<string>();
            }

            var parameterGuids = DigitalSignatureContent.Parse(SignedParameters);
            if (parameterGuids.Count == 0)
            {
                return new List<string>();
            }

            foreach (var parameterGuid in parameterGuids)
            {
                if (ReferencePath.TryParse(parameterGuid, Signatures.Object.Reference.ParameterGroup, out var path))
                {
                    _parsedSignedParameters.Add(path.ToString());
                }
                else
                {
                    _parsedSignedParameters.Add(parameterGuid);
                }
            }

            return _parsedSignedParameters;
        }

        /// <summary>
        /// A null certificate yields null rather than a signature; otherwise the result is a
        /// detached CMS signature over signingData.
        /// </summary>
        public static byte[] GenerateDigitalSignature(ReferenceObject referenceObject, X509Certificate2 certificate, byte[] signingData)
        {
            if (certificate == null)
            {
                return null;
            }

            return Sign(certificate, signingData);
        }

        private static byte[] Sign(X509Certificate2 certificate, byte[] signingData)
        {
            // With detached set, the encoded result holds only the signature and not the data, so
            // verification must be given the same bytes again.
            var signedCms = new SignedCms(new ContentInfo(signingData), true);
            // Identifies the signer by issuer and serial number; ComputeSignature needs the
            // certificate's private key.
            var cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate);

            // Silent mode, so no user prompt is shown while signing.
            signedCms.ComputeSignature(cmsSigner, true);

            return signedCms.Encode();
        }

        /// <summary>
        /// Throws CryptographicException when the blob does not match objectContent and returns
        /// normally when it verifies.
        /// </summary>
        private void CheckSignature(byte[] objectContent)
        {
            var signedCms = new SignedCms(new ContentInfo(objectContent), true);
            signedCms.Decode(DigitalSignature);
            var _ = signedCms.SignerInfos.Count;
            // verifySignatureOnly is true, so the signature value is checked but the certificate
            // chain and validity are not.
            signedCms.CheckSignature(true);
        }

        private string _signedParametersNames;
        private List<string> _parsedSignedParameters;
        /// <summary>
        /// Passes when the group has no design contexts or no context is active; otherwise the
        /// object must belong to a design context (id above 0).
        /// </summary>
        private bool ValidateDesignContextIfNeed()
        {
            var reference = Signatures.Object.Reference;
            if (!reference.ParameterGroup.SupportsDesignContexts)
                return true;

            if (reference.ConfigurationSettings.ActiveDesignContext is null)
                return true;

            return Signatures.Object.SystemFields.DesignContextId > 0;
        }
    }
}
