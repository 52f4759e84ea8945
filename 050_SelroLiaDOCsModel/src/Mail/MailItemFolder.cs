/*
 * Base mail folder bound to an account, created new with id 0 or from server folder data. The
 * Name, Comment and Icon setters pass through ValidateReadOnly, which blocks system folders, and
 * mark the folder modified. Name keeps its first previous value in _oldName until the next Save.
 * Save sends the folder to the server and registers a new folder with the account once the server
 * returns its id. Delete removes the folder on the server and then from the account.
 */
using System;
using System.Drawing;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using DataMail = SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Mail
{
    public abstract class MailItemFolder : GuidDomainObject
    {
        internal Int32 _id;
        private Guid _guid;
        private String _name;
        private String _comment;
        /// <summary>
        /// Null means the icon is unchanged; an empty array means it was cleared and should be sent
        /// as such.
        /// </summary>
        private byte[] _iconData;
        private IconImage _icon;
        private Account _account;
        private bool _isModified;
        /// <summary>
        /// Holds the name from before the first rename since the last save; later renames do not
        /// overwrite it.
        /// </summary>
        internal String _oldName;

        protected MailItemFolder(Account account, String name)
        {
            _account = account;

            _guid = Guid.NewGuid();
            _name = name;
        }
        internal MailItemFolder(Account account, DataMail.MailFolder folderData)
        {
            _account = account;

            _id = folderData.Key.Id;
            _guid = folderData.Key.Guid;

            Refresh(folderData);
        }

        /// <summary>
        /// Drops the cached image so the next Icon read decodes the new data. The modified flag is
        /// not touched.
        /// </summary>
        internal virtual void Refresh(DataMail.MailFolder folderData)
        {
            _name = folderData.Name;
            _comment = folderData.Comment;

            _iconData = folderData.Icon;
            _icon = null;
        }

        public Account Account
        {
            get { return _account; }
        }

        public bool IsModified
        {
            get { return _isModified; }
            internal set { _isModified = true; }
        }

        #region Ключ объекта

        public override Int32 Id
        {
            get { return _id; }
        }

        public override Guid Guid
        {
            get { return _guid; }
        }

        #endregion

        #region Название

        public String Name
        {
            get { return _name; }
            set
            {
                ValidateReadOnly();

                if (_name != value)
                {
                    if (_oldName == null)
                        _oldName = _name;

                    _name = value;
                    SetModified();
                }
            }
        }

        #endregion

        #region Комментарий

        public String Comment
        {
            get { return _comment; }
            set
            {
                ValidateReadOnly();

                if (_comment != value)
                {
                    _comment = value;
                    SetModified();
                }
            }
        }

        #endregion

        #region Иконка

        public IconImage Icon
        {
            get
            {
                // Resolution order: a system folder uses its SVG, then its icon. Any other folder
                // decodes its stored bytes. If both paths give nothing, the default SVG and then
                // the default icon are used.
                if (_icon == null)
                {
                    if (IsSystem)
                    {
                        byte[] svgIconData = GetSystemSvgIcon();
                        if (svgIconData.IsNullOrEmpty())
                            _icon = GetSystemIcon();
                        else
                            _icon = new IconImage(svgIconData);
                    }
                    else
                    {
                        if (_iconData != null && _iconData.Length > 0)
                        {
                            try
                            {
                                // The finally block still runs after this return, clearing the raw
                                // bytes whether decoding succeeded or failed, so a bad icon is not
                                // decoded again.
                                return _icon = IconImage.GetIconImage(_iconData);
                            }
                            catch
                            {
                            }
                            finally
                            {
                                _iconData = null;
                            }
                        }
                    }

                    if (_icon == null)
                    {
                        byte[] svgIconData = GetDefaultSvgIcon();
                        if (svgIconData.IsNullOrEmpty())
                            _icon = GetDefaultIcon();
                        else
                            _icon = new IconImage(svgIconData);
                    }
                }

                return _icon;
            }
            set
            {
                ValidateReadOnly();

                // Comparison is by reference. A null icon stores an empty array, which Save sends
                // to clear the icon on the server.
                if (!ReferenceEquals(_icon, value))
                {
                    _icon = value;
                    _iconData = value == null ? Array.Empty<byte>() : value.GetServerValue();
                    SetModified();
                }
            }
        }

        #endregion

        public virtual bool IsSystem
        {
            get
            {
                return Account.IsSystemFolder(this);
            }
        }

        /// <summary>
        /// Runs the same checks as Delete but returns false instead of throwing.
        /// </summary>
        public bool CanDelete()
        {
            if (!ValidateDeleteAccess(false))
                return false;

            if (!ValidateDelete(false))
                return false;

            return true;
        }

        internal virtual byte[] GetSystemSvgIcon()
        {
            return null;
        }

        internal virtual System.Drawing.Icon GetSystemIcon()
        {
            return null;
        }

        internal virtual System.Drawing.Icon GetDefaultIcon()
        {
            return null;
        }

        internal virtual byte[] GetDefaultSvgIcon()
        {
            return null;
        }

        protected virtual void ValidateReadOnly()
        {
            if (IsSystem)
                throw new InvalidOperationException(String.Format(Resources.Strings.Messages.CannotEditSystemObject, this));
        }

        internal bool Save(bool checkAccess = true)
        {
            if (checkAccess)
                ValidateSave();

            // An unmodified folder that already exists is not sent; a new folder (id 0) always is.
            if (!_isModified && _id > 0)
                return false;

            var data = new DataMail.MailFolder();

            data.Key = new GuidKey { Id = _id, Guid = _guid };
            // A DOCsAccount folder is sent with account id 0; other accounts send their own id.
            data.AccountId = (Account is DOCsAccount) ? 0 : Account.Id;

            data.Name = _name ?? String.Empty;
            data.Comment = _comment ?? String.Empty;

            // Icon bytes are sent only when cleared (empty array) or when a new image was set.
            if (_iconData != null)
            {
                if (_iconData.Length == 0 || _icon != null)
                    data.Icon = _iconData;
            }

            OnSaving(data);

            var result = RequestProcessor.Handle(Account.Connection.MailServer.SaveFolder(data, Account.OwnerId, null),
                error =>
                {
                    // A server refusal to change a system folder becomes an
                    // InvalidOperationException with the same message as ValidateReadOnly.
                    if (((DataMail.RequestResultError)error).Code == DataMail.RequestErrorCode.ChangeSystemFolder)
                        throw new InvalidOperationException(String.Format(Resources.Strings.Messages.CannotEditSystemObject, this));

                    return false;
                });

            _oldName = null;

            // On the first save, the server-assigned id is stored and the folder is added to the
            // account.
            if (_id == 0)
            {
                _id = result.Value.Id;
                Account.AddFolder(this);
            }

            // The icon bytes are cleared so the next save does not resend them.
            _iconData = null;
            _isModified = false;

            return true;
        }

        protected abstract void ValidateSave();
        internal abstract void OnSaving(DataMail.MailFolder folderData);
        internal abstract bool ValidateDeleteAccess(bool throwOnError = true);

        /// <summary>
        /// Fails for system folders and for folders that were never saved or were already deleted
        /// (id 0).
        /// </summary>
        protected virtual bool ValidateDelete(bool throwOnError = true)
        {
            if (IsSystem)
            {
                if (!throwOnError)
                    return false;

                throw new InvalidOperationException(String.Format(Resources.Strings.Messages.CannotDeleteSystemObject, this));
            }

            if (_id == 0)
            {
                if (!throwOnError)
                    return false;

                throw new InvalidOperationException(String.Format(Resources.Strings.Messages.FolderNotExistOrDeletedError, this));
            }

            return true;
        }

        internal bool Delete(bool validateDelete = true, bool checkAccess = true)
        {
            if (checkAccess)
                ValidateDeleteAccess();

            if (validateDelete)
                ValidateDelete();

            var result = RequestProcessor.Handle(Account.Connection.MailServer.DeleteFolder(_id, Account.OwnerId, null),
                error =>
                {
                    if (((DataMail.RequestResultError)error).Code == DataMail.RequestErrorCode.DeleteSystemFolder)
                        throw new InvalidOperationException(String.Format(Resources.Strings.Messages.CannotEditSystemObject, this));

                    return false;
                });

            if (result.Value)
                OnDelete();

            return result.Value;
        }

        /// <summary>
        /// Resetting the id to 0 makes ValidateDelete fail afterwards, and a later Save would send
        /// the folder as new.
        /// </summary>
        internal virtual void OnDelete()
        {
            Account.RemoveFolder(this);
            _id = 0;
        }

        public virtual bool SetItemsRead()
        {
            return Account.SetFolderRead(this);
        }

        public virtual bool SetItemsUnread()
        {
            return Account.SetFolderUnread(this);
        }

        protected void SetModified()
        {
            _isModified = true;
        }

        public override String ToString()
        {
            return Name;
        }
    }
}
