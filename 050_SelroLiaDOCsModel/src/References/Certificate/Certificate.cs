/*
 * Wraps a certificate record and ties its lifecycle to server-side key pairs named from the
 * record's Guid. Saving runs OnSaving and then OnSave, and both check the password through
 * CheckHashCode. After that check, a new record gets a key pair created, while an existing one may
 * have its asymmetric key re-protected under a new password. Deleting first asks the server
 * whether the certificate is in use and refuses if it is; the key pair is dropped after the base
 * delete. CreateFilter builds the search listing certificates visible to the current user,
 * optionally only unexpired ones.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using Strings = SelroLia.DOCs.Resources.Strings.Messages;

namespace SelroLia.DOCs.Model.References.Certificate
{
	/// <summary>
	/// Typed view over a reference object; each property casts the parameter indexed by a FieldKeys
	/// Guid to its concrete parameter type.
	/// </summary>
	public class Certificate :
		SpecialReferenceObject<CertificateReference>
	{


        /// <summary>
        /// Set at the start of each save from IsAdded, Id and Prototype, then OR-ed into
        /// IsNewCertificate; nothing shown here sets it back to false.
        /// </summary>
        private bool isReallyNewCertificate;

		internal Certificate(CertificateReference reference) 
			: base(reference)
		{		
		}
		public CertificateType Class
		{
			get { return (CertificateType)base.Class; }
		}

		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

        public bool IsExpired
        {
            get
            {
                // An unset date compares equal to DateTime.MinValue and counts as not expired.
                // Otherwise the midnight of the stored date is compared with the current UTC time,
                // so an expiry dated day D reads as expired from D 00:00 UTC onward.
                if (ExpirationDate.Value.Date > DateTime.MinValue)
                    return ExpirationDate.Value.Date < DateTime.UtcNow;
                return false;
            }
        }

		public DateTimeParameter ExpirationDate
		{
			get { return (DateTimeParameter)this[FieldKeys.ExpirationDate]; }
		}

		public StringParameter Algorithm
		{
			get { return (StringParameter)this[FieldKeys.Algorithm]; }
		}

		public PasswordParameter Hash
		{
			get { return (PasswordParameter)this[FieldKeys.Hash]; }
		}

        public StringParameter Note
        {
            get { return (StringParameter)this[FieldKeys.Note]; }
        }

        public DateTimeParameter BeginningOfExpiration
        {
            get { return (DateTimeParameter)this[FieldKeys.BeginningOfExpiration]; }
        }

        public BooleanParameter UseTrustedUsersList
        {
            get { return (BooleanParameter)this[FieldKeys.UseTrustedUsersList]; }
        }

        public StringParameter EncryptedText
        {
            get { return (StringParameter)this[FieldKeys.EncryptedText]; }
        }
        

        /// <summary>
        /// The bool argument picks which of the two per-certificate key names Encryptor derives
        /// from the Guid: false here, true in GetAsymmetricKeyName.
        /// </summary>
        private string GetSymmetricKeyName()
        {
            return Encryptor.GetKeyName(Guid, false);
        }

        private string GetAsymmetricKeyName()
        {
            return Encryptor.GetKeyName(Guid, true);
        }

        /// <summary>
        /// Sends both key names and the hash of the given password to the server, which reports
        /// success as a bool; on failure the calling thread blocks for 500 ms before false is
        /// returned.
        /// </summary>
        public bool OpenCloseSymmetricKey(string phKeyPassword)
        {          
            var result =  Reference.Connection.Server.OpenCloseSymmetricKey(
                Encryptor.GetKeyName(Guid, false),
                Encryptor.GetKeyName(Guid, true),
                Encryptor.GetPasswordHash(phKeyPassword));
            if (!result) //временный вызов для избежания ошибок с EMAIL, когда отправка идёт из потоков. не влияет на другие сторки.
                Thread.Sleep(500);
            return result;
        }

        /// <summary>
        /// Asks the server to re-protect the asymmetric key, passing hashes of the previous and the
        /// new password values; OnSave calls this only when both are non-empty and differ.
        /// </summary>
        private void AlterAsymmetricKey()
        {
           var asymmKeyName = GetAsymmetricKeyName();

           Reference.Connection.Server.AlterAsymmetricKey(
                asymmKeyName, 
				Encryptor.GetPasswordHash(Hash.OldSourceValue), 
				Encryptor.GetPasswordHash(Hash.SourceValue));
           Reference.Connection.CloseCertificate(this); //Заставляем после переключения КП закрыть текущую начать работу под кп без КП.
        }

        /// <summary>
        /// Stores the given string directly as the password parameter's current source value, then
        /// creates keys from that value.
        /// </summary>
        public Tuple<string,string> CreateKeysPair(string sourcePasswordHash)
        {
            Hash._sourceValue = sourcePasswordHash;
            return CreateKeysPair();
        }

        /// <summary>
        /// The asymmetric part is always RSA 2048; the symmetric method comes from the Algorithm
        /// parameter's value, and the server returns the pair as two strings.
        /// </summary>
        private Tuple<string, string> CreateKeysPair()
        {
            return Reference.Connection.Server.CreateKeysPair(Guid, Hash.SourceValue, AsymmEncryptionMethod.RSA_2048,
                                                              EncryptionMethodsHelper.GetSymmEncryptionMethod(
                                                                  Algorithm.Value));
        }

        public bool IsCertificateAvailable()
        {
			var useTrustedUsersList = UseTrustedUsersList.Value;
			return true;
		}

		/// <summary>
		/// Builds a search over the certificates reference. The first group matches certificates
		/// whose UseTrustedUsersList is false, OR certificates linked through UserCertificates to
		/// an owner that is the current user or one of the user's groups. When showExpired is
		/// false, a second And group also requires the expiration date to be null OR on or after
		/// today's UTC date. A null connection throws ArgumentNullException.
		/// </summary>
		public static Filter CreateFilter(ServerConnection connection, bool showExpired)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var userId = connection.ClientView.UserId;

			var refInfo = connection.ReferenceCatalog.Find(SelroLia.DOCs.Model.Structure.SpecialReference.Certificates);
			var mainParamGroup = refInfo.Description.GetRelations().Find(RelationKeys.UserCertificates);

			var filter = new SelroLia.DOCs.Model.Search.Filter(refInfo);
			using (var accessGroup = new SelroLia.DOCs.Model.Search.TermGroup(filter.Terms))
			using (var expiryGroup = showExpired ? null : new SelroLia.DOCs.Model.Search.TermGroup(filter.Terms, SelroLia.DOCs.Model.Search.LogicalOperator.And, SelroLia.DOCs.Model.Search.TermGroupItemType.Default))
			using (var useTrustedUsersList = new SelroLia.DOCs.Model.Search.ReferenceObjectTerm(accessGroup)
			{
				Operator = SelroLia.DOCs.Model.Search.ComparisonOperator.Equal,
				Value = false
			})
			{
				useTrustedUsersList.Path.AddParameter(refInfo.Description.Parameters.Find(FieldKeys.UseTrustedUsersList));

				// найти в фильтре все наши сертификаты смежные по группам пользователя
				var groups = connection.ClientView.GetUser().Parents.RecursiveLoad().ConvertAll(item => item.SystemFields.Id);
				// RecursiveLoad gives every group above the user; the user's own id is added at
				// the front when absent, so certificates owned directly by the user also match.
				if (!groups.Contains(userId))
					groups.Insert(0, userId);

				using (var userGroups = new SelroLia.DOCs.Model.Search.ReferenceObjectTerm(accessGroup)
				{
					Operator = SelroLia.DOCs.Model.Search.ComparisonOperator.IsOneOf,
					Value = groups,
					LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator.Or
				})
				{
					// The path runs from the certificate through the UserCertificates relation to
					// the Owner system field of the linked object.
					userGroups.Path.AddGroup(mainParamGroup);
					userGroups.Path.AddParameter(mainParamGroup.SlaveGroup.SystemParameters.Find(SelroLia.DOCs.Common.SystemFields.Owner.ToString()));
					SelroLia.DOCs.Model.Search.ReferenceObjectTerm noExpiryDate = null, notExpired = null;
					try
					{
						if (!showExpired && expiryGroup != null)
						{
							// The two terms are joined by Or inside the And group, so a
							// certificate dated today is still listed, unlike IsExpired, which
							// already treats it as expired.
							noExpiryDate = new SelroLia.DOCs.Model.Search.ReferenceObjectTerm(expiryGroup) { Operator = SelroLia.DOCs.Model.Search.ComparisonOperator.IsNull };
							noExpiryDate.Path.AddParameter(refInfo.Description.Parameters.Find(FieldKeys.ExpirationDate));

							notExpired = new SelroLia.DOCs.Model.Search.ReferenceObjectTerm(expiryGroup) { Operator = SelroLia.DOCs.Model.Search.ComparisonOperator.GreaterThanOrEqual, Value = DateTime.UtcNow.Date, LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator.Or };
							notExpired.Path.AddParameter(refInfo.Description.Parameters.Find(FieldKeys.ExpirationDate));
						}

						filter.Validate();
						return filter;
					}
					finally
					{
						noExpiryDate?.Dispose();
						notExpired?.Dispose();
					}
				}
			}

		}

		protected override ReferenceObjectParameters CreateParameters()
		{
            return new CertificateParameters(this);
		}

		/// <summary>
		/// Parameter collection whose only change from the base is making Algorithm read-only once
		/// the certificate is no longer new, matching OnSave, which rejects an Algorithm change on
		/// an existing certificate.
		/// </summary>
		private class CertificateParameters : ReferenceObjectParameters
		{
			public CertificateParameters(Certificate owner) : base(owner) { }

			public override bool IsReadOnly(ParameterInfo info)
			{
				if (info.Guid == FieldKeys.Algorithm && false == Object.IsNewCertificate)
					return true;

				return base.IsReadOnly(info);
			}

			public new Certificate Object => (Certificate)base.Object;
		}

        /// <summary>
        /// A certificate counts as new when it is added, has no Id yet, is a copy made from a
        /// prototype, or was captured as new at the start of the current save.
        /// </summary>
        internal bool IsNewCertificate { get { return isReallyNewCertificate || IsAdded || Id == 0 || Prototype != null; } }

		/// <summary>
		/// For an existing certificate, it opens the symmetric key with the previous password and
		/// then rejects setting a password where none was stored before. Example: old value empty
		/// and new value "x" wipes both values, then throws or returns false. For a new
		/// certificate, an entirely empty password throws when throwException is set. True means an
		/// existing certificate passed the check.
		/// </summary>
		internal bool CheckHashCode(bool throwException)
        {
            if (false == IsNewCertificate)
            {
                //already saved certificate or created copy 
                OpenCloseSymmetricKey(Hash.OldSourceValue);

                if (Hash.OldSourceValue != Hash.SourceValue && String.IsNullOrEmpty(Hash.OldSourceValue) && false == String.IsNullOrEmpty(Hash.SourceValue))
                {
                    //trying to use Certificate password when access is denied
                    //destroy password parameter value
                    Hash._sourceValue = String.Empty;
                    Hash._oldSourceValue = String.Empty;
                    if (throwException)
                        throw new InvalidOperationException(Strings.CannotEditAccessCodeOnCertificate);
                    return false; //invalid use of Certificate
                }
            }
            else
            {
                //new certificate
                if (String.IsNullOrEmpty(Hash.SourceValue) && String.IsNullOrEmpty(Hash.OldSourceValue))
                {
                    //empty password
                    if (throwException)
                        throw new InvalidOperationException(Strings.CertificatePasswordIsEmpty);
                }
                // New certificates reach this line even with a valid password, so false alone does
                // not signal an error for them.
                return false;
            }
            return true; //valid use of Certificate
        }

        /// <summary>
        /// Captures newness first, so IsNewCertificate does not depend on IsAdded or Id still
        /// holding their pre-save values when OnSave runs.
        /// </summary>
        protected override bool OnSaving()
        {
            isReallyNewCertificate = IsAdded || Id == 0 || Prototype != null;

			CheckHashCode(true);
            
            return base.OnSaving();
        }

        /// <summary>
        /// Asks the server which items use this certificate. If there are any, it throws with a
        /// message naming the certificate, followed by a blank line and one line per item.
        /// Otherwise it closes the certificate on the connection before the base delete proceeds.
        /// </summary>
        protected override bool OnDeleting()
        {
            var certificateList = Reference.Connection.Server.CertificateInUse(Guid);
            if (certificateList.Count > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendFormat(Strings.CertificatePasswordIsInUse, Name);
				sb.AppendLine();
				sb.AppendLine();
                certificateList.ForEach(item => sb.AppendLine(item.ToString()));
      
                throw new InvalidOperationException(sb.ToString());
            }
            Reference.Connection.CloseCertificate(this);
            return base.OnDeleting();
        }

        /// <summary>
        /// If base.OnDelete throws, DropKeysPair is not reached and the server keys remain.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            Reference.Connection.Server.DropKeysPair(Guid);
        }

        /// <summary>
        /// Repeats the password check with exceptions enabled. An added certificate then gets its
        /// keys created. For an existing one, an Algorithm change is rejected, and the key is
        /// re-protected when the password moved from one non-empty value to another.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {

			CheckHashCode(true);

			try
            {
                if (isAdded)
                {
                    CreateKeysPair();
                }
                else
                {
                    if (Algorithm.IsModified)
                        throw new InvalidOperationException(Strings.AlgorithmParameterIsReadOnly);

                    if (!String.IsNullOrEmpty(Hash.OldSourceValue) &&
                        !String.IsNullOrEmpty(Hash.SourceValue) &&
                        Hash.OldSourceValue != Hash.SourceValue)
                    {
                        AlterAsymmetricKey();
                    }
                }
            }
            finally
            {
                // Both password values are cleared whether key work succeeded or threw, so no
                // password text stays on the object after a save; base.OnSave still runs on
                // failure.
                Hash._sourceValue = String.Empty;
                Hash._oldSourceValue = String.Empty;
                base.OnSave(isAdded);
            }
        }
		/// <summary>
		/// Objects linked through the UserCertificates relation; the Add and Remove helpers below
		/// use the same relation key.
		/// </summary>
		public ReferenceObjectCollection UserCertificates { get { return Links.ToMany[RelationKeys.UserCertificates].Objects; } }

		public ReferenceObject AddUserCertificates(ReferenceObject newLinkedObject) { return AddLinkedObject(RelationKeys.UserCertificates, newLinkedObject); }

		public bool RemoveUserCertificates(ReferenceObject linkedObject) { return RemoveLinkedObject(RelationKeys.UserCertificates, linkedObject); }


        // Вложенный класс связей
		public class RelationKeys
		{
			public static readonly Guid UserCertificates = new Guid("c64e4017-04de-48f7-9144-9584accbbb9d");
		}


        // Вложенный класс параметров
		public class FieldKeys
        {
			/// <summary>
			/// These Guids identify the certificate parameters in the reference description; the
			/// property getters above and CreateFilter look parameters up by them.
			/// </summary>
			public static readonly Guid Name = new Guid("1311bbb6-267b-4c66-bb99-ffaee33e5b57");
			public static readonly Guid ExpirationDate = new Guid("095d2256-8933-461a-b5ff-29a5bfc59a04");
			public static readonly Guid Algorithm = new Guid("e03f9f7a-0ca8-476f-9c6f-50192c279448");
			public static readonly Guid Hash = new Guid("2f9b0424-0c69-413d-9274-23c807c4ea93");
			public static readonly Guid Note = new Guid("0df8f17a-342a-4d4d-ab2a-097f57d21a6d");
			public static readonly Guid BeginningOfExpiration = new Guid("09a3bada-1b53-4209-92fe-cb837767ad44");
			public static readonly Guid UseTrustedUsersList = new Guid("8cc43318-58d1-41f3-9a88-19f58267f757");
			public static readonly Guid EncryptedText = new Guid("c7af506c-e4b6-4e6a-b91e-7375ffe46129");
		}
	}
}
