/*
 * Wraps one user record and exposes its stored parameters as typed properties, together with
 * password, account-locking, settings and caching file server operations. Most getters index
 * ParameterValues by a Guid from Fields and cast the result. Signature is different: it finds its
 * Guid once by name and keeps it in a static field. Password operations first validate against
 * PasswordPolicySettings. For an unsaved object they set the parameter; otherwise they send MD5
 * hashes to the server. Locking and unlocking switch the object's class inside a
 * BeginChanges/EndChanges pair, and the caching file server lookup checks the user's own link
 * first and then walks its parent groups level by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Folders;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.References.CachingFileServer;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Users
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public class User : UserReferenceObject
	{
		#region Static

		/// <summary>
		/// Guids of the user class parameters. Each property below reads ParameterValues by one of
		/// these keys, so changing a value here changes which stored parameter that property
		/// addresses.
		/// </summary>
		public static class Fields
		{
			/// <summary>
			/// Имя.
			/// </summary>
			public static readonly Guid FirstName = new Guid( "0F3B4B68-72D6-4376-8258-F41A512CAC73" );
			/// <summary>
			/// Фамилия.
			/// </summary>
			public static readonly Guid LastName = new Guid( "76A97C36-F2D6-49AD-ABB0-F5FDC91C071B" );
			/// <summary>
			/// Отчество.
			/// </summary>
			public static readonly Guid Patronymic = new Guid( "6D5A1CE6-59FC-4D1C-9B1F-67980695EDC0" );
			/// <summary>
			/// Сокращённое ФИО.
			/// </summary>
			public static readonly Guid ShortName = new Guid( "00E19B83-9889-40B1-BEF9-F4098DD9D783" );

            /// <summary>
            /// Мастер-пароля.
            /// </summary>
            public static readonly Guid MasterPassword = new Guid("bd31a90e-4c7d-44a1-aa49-a2c1187e978a");
            /// <summary>
            /// Пароля.
            /// </summary>
            public static readonly Guid Password = new Guid( "5AAC6BA5-4178-4D24-9ED1-CE1836AD112D" );
            /// <summary>
            /// Запретить смену пароля.
            /// </summary>
            public static readonly Guid ForbidChangePassword = new Guid("cd8f3792-6511-4095-9c3a-b6b424545a00");
            /// <summary>
            /// Срок действия пароля.
            /// </summary>
            public static readonly Guid PasswordExpirationDate = new Guid("a9843504-dd09-4281-a701-ace472cd6c8b");
            /// <summary>
            /// Логин.
            /// </summary>
            public static readonly Guid Login = new Guid( "42C81C2B-7354-46AA-9547-0F1A93E9D4E1" );
			/// <summary>
			/// Пол.
			/// </summary>
			public static readonly Guid Sex = new Guid( "69AFB207-CB47-4D4C-B482-9565320E2256" );
			/// <summary>
			/// Фото.
			/// </summary>
			public static readonly Guid Photo = new Guid( "C3813063-EDE2-45B8-925C-7B09E7D83687" );
			/// <summary>
			/// Дата рождения.
			/// </summary>
			public static readonly Guid Birthday = new Guid( "5BA4B32F-A189-47AC-802A-E8D03220CCA9" );

            /// <summary>
            /// Часть ёмкого идентификатора безопасности пользователя, описывающего атрибуты аутентификции.
            /// </summary>
            public static readonly Guid SID = new Guid("7ac986dd-cbb4-4c0b-819e-7bdaa756c6a8");
            /// <summary>
            /// Признак доступа только из доменов
            /// </summary>
            public static readonly Guid SIDOnly = new Guid("af1b3a39-a7a0-44b2-ad97-099c81fe9c28");

            /// <summary>
            /// Адрес электронной почты.
            /// </summary>
            public static readonly Guid EMail = new Guid( "E17261A6-3082-4D2A-8FDE-4AEE7156EE80" );
            /// <summary>
            /// Режим отправки e-mail.
            /// </summary>
            public static readonly Guid MailSendType = new Guid("0aede98d-00b7-4512-9a04-80d143ac9c21");

            /// <summary>
            /// Телефон рабочий.
            /// </summary>
            public static readonly Guid BusinessPhone = new Guid("21BAB9DE-CFBF-4870-BB9E-D0855D0A5C4A");
            /// <summary>
            /// Телефон внутренний.
            /// </summary>
            public static readonly Guid InternalPhone = new Guid("65F7E888-F2FA-471E-98EA-125802CA7D25");
            /// <summary>
            /// Телефон мобильный.
            /// </summary>
            public static readonly Guid MobilePhone = new Guid("3686CD58-D837-4707-ABD2-8EC7F9410E75");
            /// <summary>
            /// Телефон домашний.
            /// </summary>
            public static readonly Guid HomePhone = new Guid("FF8B90CD-D396-43FD-93A6-ED6A03AE1878");
            /// <summary>
            /// Факс рабочий.
            /// </summary>
            public static readonly Guid Fax = new Guid("1DA394A2-3FC4-4E3A-943D-DC9E1457AFD7");

            /// <summary>
            /// Дата первого рабочего дня.
            /// </summary>
            public static readonly Guid FirstWorkDay = new Guid("5B0B8D92-E0F6-4CBC-BBFA-BB071E07206B");
            /// <summary>
            /// Дата начала действия отсутствия сотрудника.
            /// </summary>
            public static readonly Guid StartAbsentDate = new Guid("B3DB30BE-2008-42FE-8617-46B0E6E13448");
            /// <summary>
            /// Дата окончания действия отсутствия сотрудника.
            /// </summary>
            public static readonly Guid AbsentDate = new Guid("00092196-16D3-4228-BB75-BC17E1A8C30A");
            /// <summary>
            /// Причина отсутствия.
            /// </summary>
            public static readonly Guid AbsenceReason = new Guid("3B3F2FD3-A0FB-4B9D-AF0C-5737B6E9B075");

            /// <summary>
            /// Дата блокировки пользователя.
            /// </summary>
            public static readonly Guid BlockingDate = new Guid("F1862FEF-C215-4D66-B3A5-53C1D144A3FD");
            /// <summary>
            /// Причина блокировки пользователя.
            /// </summary>
            public static readonly Guid BlockingReason = new Guid("5B4E1735-03E3-4054-8FBE-B99F9C8C7BCE");

            /// <summary>
            /// Настройки почтового клиента.
            /// </summary>
            public static readonly Guid MailSettings = new Guid("984b83dd-3134-46d9-b20d-2f00baab06e1");
			/// <summary>
			/// Разрешить совместную работу с теми же рабочими областями.
			/// </summary>
			public static readonly Guid SharedWorkspace = new Guid("c2cc6bfc-5d71-4ed1-8cc8-27e2a099e0c7");
		}

		/// <summary>
		/// Системный пользователь.
		/// </summary>
		public static readonly Guid EvreTro = new Guid( "df7ea1ff-e22c-4152-89e5-1175ca068c8f" );

		/// <summary>
		/// Guid of the signature image parameter, resolved on the first use of Signature and shared
		/// by all User instances. Guid.Empty means no image parameter named "SignatureImage" was
		/// found. Once set, it is never looked up again, so the class of the first instance that
		/// asks decides the value for every later one.
		/// </summary>
		private static Guid? _signatureParameterGuid;

		#endregion

		/// <summary>
		/// Internal, so User objects are only constructed inside this assembly and always receive
		/// their owning reference.
		/// </summary>
		internal User( UserReference reference ) : base( reference )
		{
		}

        #region Properties

        /// <summary>
        /// Получает параметр Имя.
        /// </summary>
        public StringParameter FirstName
        {
            // Indexes by field Guid and casts; if the stored parameter has another type, the cast
            // throws InvalidCastException.
            get { return (StringParameter)ParameterValues[ Fields.FirstName ]; }
        }

        /// <summary>
        /// Получает параметр Фамилия.
        /// </summary>
        public StringParameter LastName
        {
            get { return (StringParameter)ParameterValues[Fields.LastName]; }
        }

        /// <summary>
        /// Получает параметр Отчество.
        /// </summary>
        public StringParameter Patronymic
        {
            get { return (StringParameter)ParameterValues[Fields.Patronymic]; }
        }

        /// <summary>
        /// Получает параметр Сокращённое ФИО.
        /// </summary>
        public StringParameter ShortName
        {
            get { return (StringParameter)ParameterValues[Fields.ShortName]; }
        }

        /// <summary>
        /// Получает параметр Логин.
        /// </summary>
        public StringParameter Login
        {
            get { return (StringParameter)ParameterValues[Fields.Login]; }
        }

        /// <summary>
        /// Получает параметр Пароль.
        /// </summary>
        public PasswordParameter Password
        {
            get { return (PasswordParameter)ParameterValues[Fields.Password]; }
        }

        /// <summary>
        /// Получает параметр Мастер-пароль.
        /// </summary>
        public PasswordParameter MasterPassword
        {
            get { return (PasswordParameter)ParameterValues[Fields.MasterPassword]; }
        }

        /// <summary>
        /// Получает параметр Запретить смену пароля.
        /// </summary>
        public Boolean ForbidChangePassword
        {
            // Unlike its neighbours, returns the unwrapped bool rather than the parameter, so the
            // flag cannot be set through this property.
            get { return ((BooleanParameter)ParameterValues[Fields.ForbidChangePassword]).Value; }
        }

        /// <summary>
        /// Получает параметр Срок действия пароля.
        /// </summary>
        public DateTimeParameter PasswordExpirationDate
        {
            get { return (DateTimeParameter)ParameterValues[Fields.PasswordExpirationDate]; }
        }

        /// <summary>
        /// Получает параметр Пол.
        /// </summary>
        public Int32Parameter Sex
        {
            get { return (Int32Parameter)ParameterValues[Fields.Sex]; }
        }

        /// <summary>
        /// Получает параметр Дата рождения.
        /// </summary>
        public DateTimeParameter Birthday
        {
            get { return (DateTimeParameter)ParameterValues[Fields.Birthday]; }
        }

        /// <summary>
        /// Получает параметр Адрес электронной почты.
        /// </summary>
        public StringParameter Email
        {
            get { return (StringParameter)ParameterValues[Fields.EMail]; }
        }

        /// <summary>
        /// Получает параметр Режим отправки e-mail.
        /// </summary>
        public ByteParameter MailSendType
        {
            get { return (ByteParameter)ParameterValues[Fields.MailSendType]; }
        }

        /// <summary>
        /// Получает режим отправки e-mail.
        /// </summary>
        public MailSendMode MailSendMode
        {
            // Casts the raw byte of MailSendType to the enum; a byte with no named member still
            // casts without error.
            get { return (MailSendMode)MailSendType.Value; }
        }

        /// <summary>
        /// Получает параметр Телефон рабочий.
        /// </summary>
        public StringParameter BusinessPhone
        {
            get { return (StringParameter)ParameterValues[Fields.BusinessPhone]; }
        }

        /// <summary>
        /// Получает параметр Телефон внутренний.
        /// </summary>
        public StringParameter InternalPhone
        {
            get { return (StringParameter)ParameterValues[Fields.InternalPhone]; }
        }

        /// <summary>
        /// Получает параметр Телефон мобильный.
        /// </summary>
        public StringParameter MobilePhone
        {
            get { return (StringParameter)ParameterValues[Fields.MobilePhone]; }
        }

        /// <summary>
        /// Получает параметр Телефон домашний.
        /// </summary>
        public StringParameter HomePhone
        {
            get { return (StringParameter)ParameterValues[Fields.HomePhone]; }
        }

        /// <summary>
        /// Получает параметр Факс рабочий.
        /// </summary>
        public StringParameter Fax
        {
            get { return (StringParameter)ParameterValues[Fields.Fax]; }
        }

        /// <summary>
        /// Получает параметр Дата блокировки пользователя.
        /// </summary>
        public DateTimeParameter BlockingDate
        {
            get { return (DateTimeParameter)ParameterValues[Fields.BlockingDate]; }
        }

        /// <summary>
        /// Получает параметр Причина блокировки пользователя.
        /// </summary>
        public StringParameter BlockingReason
        {
            get { return (StringParameter)ParameterValues[Fields.BlockingReason]; }
        }

        /// <summary>
        /// Получает параметр Соответствие доменному пользователя.
        /// </summary>
        public StringParameter Sid
        {
            get { return (StringParameter)ParameterValues[Fields.SID]; }
        }

        /// <summary>
        /// Получает параметр Разрешить вход в систему только из домена.
        /// </summary>
        public BooleanParameter SidOnly
        {
            get { return (BooleanParameter)ParameterValues[Fields.SIDOnly]; }
        }

        /// <summary>
        /// Получает параметр Фото.
        /// </summary>
        public ImageParameter Photo
        {
            get { return (ImageParameter)ParameterValues[ Fields.Photo ]; }
        }

        /// <summary>
        /// Получает параметр Дата первого рабочего дня.
        /// </summary>
        public DateTimeParameter FirstWorkDay
        {
            get { return (DateTimeParameter) ParameterValues[Fields.FirstWorkDay]; }
        }

        /// <summary>
        /// Получает параметр Настройки почтового клиента.
        /// </summary>
        public StringParameter MailSettings
        {
            get { return (StringParameter)ParameterValues[Fields.MailSettings]; }
        }

        /// <summary>
        /// Получает параметр Подпись.
        /// </summary>
        public ImageParameter Signature
        {
            get
            {
                if (_signatureParameterGuid == null)
                {
                    // Looked up by name among the class's one-to-one parameters, since Fields has
                    // no Guid for the signature.
                    var parameter = Class.OneToOneParameters.Find("SignatureImage");
                    // A missing parameter, or one that is not an image, is remembered as
                    // Guid.Empty so the search is not repeated.
                    _signatureParameterGuid = parameter == null || parameter.Type != ParameterType.Image ? Guid.Empty : parameter.Guid;
                }
                // Returns null instead of throwing when the class has no usable signature
                // parameter.
                return _signatureParameterGuid == Guid.Empty ? null : (ImageParameter)ParameterValues[(Guid)_signatureParameterGuid];
            }
        }

        /// <summary>
        /// Получает параметр Разрешить совместную работу с теми же рабочими областями.
        /// </summary>
        public BooleanParameter SharedWorkspace
        {
            get { return (BooleanParameter)ParameterValues[Fields.SharedWorkspace]; }
        }

        /// <summary>
        /// Получает объект кэширующего файл-сервера связанного с данным пользователем.
        /// </summary>
        public CachingFileServerObject CachingFileServer
        {
            // Reads only this user's own link and does not fall back to parent groups, unlike
            // GetCurrentCachingFileServer.
            get { return Links.ToOne[RelationKeys.CachingFileServer].LinkedObject as CachingFileServerObject; }
            set { Links.ToOne[RelationKeys.CachingFileServer].SetLinkedObject( value ); }
        }

        /// <summary>
        /// Получает признак, что текущий клиент является этим пользователем.
        /// </summary>
        public Boolean IsCurrent
        {
            get
            {
                // Compares this object's id with the id of the user the connection is logged in
                // as.
                return _baseObject.Id == Reference.Connection.ClientView.UserId;
            }
        }

        /// <summary>
        /// Получает признак, что этот пользователь является системным пользователем.
        /// </summary>
        public Boolean IsSystem
        {
            get
            {
                // True only for the object whose Guid equals EvreTro.
                return _baseObject.Guid == EvreTro;
            }
        }

        #endregion

        /// <summary>
        /// Изменяет пароль текущего пользователя.
        /// </summary>
        /// <param name="oldPassword">Текущий пароль.</param>
        /// <param name="newPassword">Новый пароль.</param>
        /// <param name="changeOnLogin">Изменить на входе в систему.</param>
        public Boolean ChangePassword( String oldPassword, String newPassword, Boolean changeOnLogin = false )
        {
            // Policy settings are read on each call, and validation runs before the rights checks,
            // so policy errors come first even for callers without rights.
            var passwordPolicySettings = new PasswordPolicySettings(Reference.Connection);
            // Null passwords become empty strings, so that validation and hashing always get a
            // string.
            if (newPassword == null)
                newPassword = String.Empty;
            if (oldPassword == null)
                oldPassword = String.Empty;
            passwordPolicySettings.ValidateNewPassword(oldPassword, newPassword);
            // A user not yet saved only gets the plain value in its Password parameter; no rights
            // check and no server call happen.
            if (IsAdded)
            {
                Password.Value = newPassword;
                return true;
            }
            // Only the user themselves or an administrator may continue; anyone else gets an
            // InvalidOperationException with no message.
            if (!IsCurrent && !Reference.Connection.IsAdministrator)
                throw new InvalidOperationException();
            // ForbidChangePassword stops even the user themselves, while administrators bypass it.
            if (ForbidChangePassword && !Reference.Connection.IsAdministrator)
                throw new InvalidOperationException(Messages.ChangingPasswordForbidden);
            // duration is the expiry sent with the new password: null when the policy sets no
            // duration, otherwise the policy's NowWithOffset.
            DateTime? duration = null;
            if (passwordPolicySettings.Data.Duration != null)
                duration = passwordPolicySettings.Data.Duration.Value.NowWithOffset;
            // changeOnLogin overrides the policy with midnight of the previous day, a date already
            // in the past; called on the 10th, it sends the 9th at 00:00.
            if (changeOnLogin)
                duration = DateTime.Today.AddDays(-1);
            // Both passwords are sent as MD5HashString.Encrypt results, not as plain text, and the
            // server's bool result is returned unchanged.
            return Reference.Connection.Server.ChangePassword(
                Id,
                MD5HashString.Encrypt(oldPassword),
                MD5HashString.Encrypt(newPassword),
                duration);
        }

        /// <summary>
        /// Устанавливает мастер-пароль текущего пользователя.
        /// </summary>
        /// <param name="masterPassword">Мастер-пароль.</param>
        public Boolean SetMasterPassword(String masterPassword)
        {
            // Follows the same sequence as ChangePassword, but validates with an empty old
            // password and sends no expiry.
            var passwordPolicySettings = new PasswordPolicySettings(Reference.Connection);
            if (masterPassword == null)
                masterPassword = String.Empty;
            passwordPolicySettings.ValidateNewPassword(String.Empty, masterPassword);
            if (IsAdded)
            {
                MasterPassword.Value = masterPassword;
                return true;
            }
            if (!IsCurrent && !Reference.Connection.IsAdministrator)
                throw new InvalidOperationException();
            // The same forbid rule as for passwords applies, with its own message.
            if (ForbidChangePassword && !Reference.Connection.IsAdministrator)
                throw new InvalidOperationException(Messages.SetMasterPasswordForbidden);
            return Reference.Connection.Server.SetMasterPassword(Id, MD5HashString.Encrypt(masterPassword));
        }

        /// <summary>
        /// Asks the server on every call; nothing is cached here.
        /// </summary>
        public Boolean IsMasterPasswordExists()
        {
            return Reference.Connection.Server.IsMasterPasswordExists(Id);
        }

        /// <summary>
        /// The server does the work for this user id; the bool is its result.
        /// </summary>
        public Boolean SetPasswordFromMasterPassword()
        {
            return Reference.Connection.Server.SetPasswordFromMasterPassword(Id);
        }

        /// <summary>
        /// Unlike the CachingFileServer property, falls back to the user's groups up the parent
        /// chain.
        /// </summary>
        public CachingFileServerObject GetCurrentCachingFileServer()
        {
            return GetCachingFileServer(this);
        }

        public ValueTask<CachingFileServerObject> GetCurrentCachingFileServerAsync(CancellationToken token = default)
        {
            return GetCachingFileServerAsync(this, token);
        }

        protected override bool OnSaving()
        {
            // Only a changed, non-empty Sid is checked. GetUserBySid returns the id of a user that
            // already holds that Sid. A positive id other than this one's means another user owns
            // it: saving user 42 when user 17 holds the Sid throws, while 0 or 42 lets the save go
            // on.
            if (Sid.IsModified && !Sid.IsEmpty)
            {
                var id = this.Reference.Connection.Server.GetUserBySid(Sid.Value);
                if (id > 0 && id != this._baseObject.Id)
                {
                    throw new DomainUserExistsException(Sid);
                }
            }
            return base.OnSaving();
        }

        protected override String ToStringBase()
        {
            // Display text is the FullName parameter, which SetFullName builds from the name
            // parts.
            return FullName.Value;
        }

        protected override Boolean CanChangeClass( ClassObject newClass, Boolean throwOnError )
        {
            // Non-administrators get an exception whatever throwOnError says.
            if ( !Reference.Connection.IsAdministrator )
                throw new InvalidOperationException( Messages.UserClassChangingDeniedError );

            // The cast throws if newClass is not a UserType. Employee, administrator, disconnected
            // and outside user types are accepted at once; any other target class is left to the
            // base check.
            UserType newType = (UserType) newClass;
            if ( newType.IsEmployee || newType.IsAdministrator || newType.IsDisconnectedUser || newType.IsOutsideUser )
                return true;

            return base.CanChangeClass( newClass, throwOnError );
        }

        /// <summary>
        /// Only the logged-in user may reset their own settings. The server clears the settings for
        /// application, which is empty by default.
        /// </summary>
        public void RestoreSettings( string application = "" )
		{
			if ( Reference.Connection.ClientView.UserId != this.Id )
				throw new InvalidOperationException( Messages.ErrorRestoreSettings );

			Reference.Connection.Server.ClearUserSettings( new List<int>() { this.Id }, application );
			// Clears the whole local settings cache, not only the entries for application, so
			// values cached before the reset are not served afterwards.
			Reference.Connection.SettingsCache.Clear();
		}

		/// <summary>
		/// Проверяет корректность/полноту вводимых данных объекта и, при необходимости, меняет объект (используется, например, для расчёта динамических параметров объекта).
		/// </summary>
		protected override void UpdateDynamicParameters()
		{
			// Trims only modified name parts; unmodified values stay as stored.
			if ( FirstName.IsModified )
				FirstName.Value = FirstName.Value.Trim();

			if ( Patronymic.IsModified )
				Patronymic.Value = Patronymic.Value.Trim();

			if ( LastName.IsModified )
				LastName.Value = LastName.Value.Trim();

			// Runs after the trimming, so FullName is built from the trimmed parts and rebuilt on
			// every call.
			SetFullName();

            // New users always have Password marked modified, even when no password was ever set.
            if (IsAdded)
                Password.SetModified(true);
        }

		protected override Boolean OnDeleting()
        {
			// Users can never be deleted this way; every attempt throws NotSupportedException,
			// with the message formatted using this object.
			throw new NotSupportedException( string.Format( Messages.DeletingUserError, this ) );
		}

		private void SetFullName()
		{
			// Order is last name, first name, patronymic, each converted to a string. Null or
			// empty parts are dropped, so no double spaces appear: "Smith", "John" and "" give
			// "Smith John".
			string[] strs = { LastName, FirstName, Patronymic };

			FullName.Value = String.Join( " ", strs.Where( n => !String.IsNullOrEmpty( n ) ).ToArray() );
		}

		public override List<User> GetAllInternalUsers( bool reloadChildren )
		{
			// A single user's internal users are just itself; reloadChildren has no effect here.
			return new List<User>() { this };
		}

		public override List<UserReferenceObject> GetAllInternalUsersAndGroups( bool reloadChildren )
		{
			// Same as GetAllInternalUsers: the only member is this user.
			return new List<UserReferenceObject>() { this };
		}

        public User LockAccount()
        {
            // Overload with no extra action on the locked user.
            return LockAccount(null);
        }

        public User LockAccount(Action<User> actionOnDisconnectedUser)
        {
            // A user who is already disconnected is returned unchanged and gets no new blocking
            // date.
            if (Class.IsDisconnectedUser)
                return this;

            // BeginChanges with the disconnected-user class starts the edit and changes the class.
            // The returned object, not this, is edited and returned.
            var user = (User)BeginChanges(Reference.Classes.DisconnectedUserType);
            try
            {
                // Sets the blocking date to local time. The callback can set further fields, such
                // as BlockingReason, before EndChanges commits them.
                user.BlockingDate.Value = DateTime.Now;
                actionOnDisconnectedUser?.Invoke(user);
                user.EndChanges();
                return user;
            }
            catch
            {
                // Any failure, including one from the callback, cancels the pending class change
                // before the exception is rethrown.
                user.CancelChanges();
                throw;
            }
        }

        public User UnlockAccount()
        {
            // Only disconnected users are changed; any other user is returned as is.
            if (!Class.IsDisconnectedUser)
                return this;

            // Switches the class to the employee type and changes no other field, so BlockingDate
            // and BlockingReason keep their values.
            var user = (User)BeginChanges(Reference.Classes.EmployerType);
            try
            {
                user.EndChanges();
                return user;
            }
            catch
            {
                user.CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// Checks the user's own link first. Otherwise it searches the parents breadth-first: every
        /// group on one level is checked in order, the first with a link wins, and the next level
        /// is all parents of that level. For a user in groups A and B, with A inside C, A and B are
        /// checked before C. Returns null when no ancestor has a link.
        /// </summary>
        private static CachingFileServerObject GetCachingFileServer(UserReferenceObject user)
        {
            if (TryGetFileServerCore(user, out var fileServerObject))
                return fileServerObject;

            // Parents are loaded only when not already loaded; higher levels are then read from
            // each parent's Parents collection.
            if (!user.IsParentsLoaded)
                user.Reference.RecursiveLoad(new[] { user }, RelationLoadSettings.RecursiveLoadDirection.Parents);
            var parents = user.Parents.OfType<UserReferenceObject>().ToList();
            while (parents.Count > 0)
            {
                foreach (var parent in parents)
                {
                    if (TryGetFileServerCore(parent, out fileServerObject))
                        return fileServerObject;
                }
                // A group reached by two paths appears more than once in the next level and is
                // checked again.
                parents = parents.SelectMany(p => p.Parents.OfType<UserReferenceObject>()).ToList();
            }

            return null;
        }

        /// <summary>
        /// Same search as GetCachingFileServer. The user's own link is resolved asynchronously and
        /// the load is awaited, while parent levels use the synchronous TryGetFileServerCore.
        /// </summary>
        private static async ValueTask<CachingFileServerObject> GetCachingFileServerAsync(UserReferenceObject user,
            CancellationToken token)
        {
            // ConfigureAwait(false) means the continuations do not return to the caller's
            // synchronization context.
            var (success, fileServerObject) = await TryGetFileServerCoreAsync(user, token).ConfigureAwait(false);
            if (success)
                return fileServerObject;

            if (!user.IsParentsLoaded)
                await user.Reference.RecursiveLoadAsync(
                    new[] { user },
                    RelationLoadSettings.RecursiveLoadDirection.Parents,
                    token: token)
                    .ConfigureAwait(false);
            var parents = user.Parents.OfType<UserReferenceObject>().ToList();
            while (parents.Count > 0)
            {
                foreach (var parent in parents)
                {
                    if (TryGetFileServerCore(parent, out fileServerObject))
                        return fileServerObject;
                }
                parents = parents.SelectMany(p => p.Parents.OfType<UserReferenceObject>()).ToList();
            }

            return null;
        }

        private static bool TryGetFileServerCore(UserReferenceObject user, out CachingFileServerObject fileServer)
        {
            // Find gives null when the link is absent, so both a missing link and a link to an
            // object of another type result in false.
            fileServer = user.Links.ToOne.Find(RelationKeys.CachingFileServer)?.LinkedObject as CachingFileServerObject;
            return fileServer != null;
        }

        private static async ValueTask<(bool Success, CachingFileServerObject FileServer)> TryGetFileServerCoreAsync(
            UserReferenceObject user,
            CancellationToken token)
        {
            // Resolves the linked object through GetLinkedObjectAsync instead of LinkedObject. The
            // tuple takes the place of the out parameter, which async methods cannot have.
            var fileServer = user.Links.ToOne.Find(RelationKeys.CachingFileServer) is { } link ?
                (await link.GetLinkedObjectAsync(token).ConfigureAwait(false) as CachingFileServerObject) :
                null;
            return (fileServer != null, fileServer);
        }
	}
}
