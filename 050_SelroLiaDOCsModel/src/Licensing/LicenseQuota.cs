/*
 * Holds one editable per-user license quota and tracks whether it is new, changed or deleted until
 * its edits are committed to the server. Edits follow a session: BeginChanges snapshots
 * TotalCount, the setters flag changes, and then either EndChangesAsync saves through the
 * connection's license manager or CancelChanges restores the snapshot. A saved quota's user is
 * fixed, so only a new quota accepts a User. After DeleteAsync, the quota refuses to start any
 * further edit session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.References.Users;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Licensing
{
    public class LicenseQuota
    {
        private readonly ServerConnection _connection;

        /// <summary>
        /// The latest server record, replaced by the record returned on save, so that
        /// AvailableCount and the UserId fallback both follow it.
        /// </summary>
        private SelroLia.DOCs.Data.LicenseQuota _source;
        /// <summary>
        /// The snapshot that CancelChanges restores from; null means no edit session is open.
        /// </summary>
        private EditData _previousStateData;

        private int _totalCount;
        private UserReferenceObject _user;

        /// <summary>
        /// Инициализирует экземпляр, заполняя поля из источника, указанного в аргументах.
        /// </summary>
        /// <param name="source">Источник данных.</param>
        internal LicenseQuota(ServerConnection connection, SelroLia.DOCs.Data.LicenseQuota source, UserReferenceObject userObject)
        {
            _connection = connection;
            _source = source;
            _totalCount = _source.TotalCount;
            _user = userObject;
        }

        /// <summary>
        /// For an unsaved quota, an edit session opens at once, and its snapshot records TotalCount
        /// 0 because nothing has been set yet.
        /// </summary>
        internal LicenseQuota(ServerConnection connection, ModuleLicense license)
        {
            IsAdded = true;

            _connection = connection;
            _previousStateData = new EditData(this);
            _source = new SelroLia.DOCs.Data.LicenseQuota
            {
                LicenseId = license.LicenseId,
            };
        }

        public bool IsAdded { get; private set; }

        public bool IsModified { get; private set; }

        public bool IsDeleted { get; private set; }

        public ModuleLicense License => ModuleLicense.GetLicense(_source.LicenseId);

        public int AvailableCount => _source.AvailableCount;

        public UserReferenceObject User
        {
            get => _user;
            set
            {
                if (!IsAdded)
                {
                    throw new InvalidOperationException(Strings.Messages.SavedLicenseQuotaUserChangeNotAllowed);
                }

                _user = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// When no user object is held, this falls back to the Id from the server record, which is
        /// the value that DeleteAsync sends.
        /// </summary>
        public int UserId => User?.Id ?? _source.UserId;

        public int TotalCount
        {
            get => _totalCount;
            set
            {
                // Assigning the current value does not mark the quota: changing 5 to 5 leaves it
                // unmodified, while changing 5 to 8 marks it.
                if (_totalCount == value)
                {
                    return;
                }

                _totalCount = value;
                IsModified = true;
            }
        }

        public void BeginChanges()
        {
            if (IsDeleted)
            {
                throw new InvalidOperationException(Strings.Messages.DeletedLicenseQuotaEditNotAllowed);
            }

            // A repeated call keeps the first snapshot, so cancelling goes back to the state from
            // that first call.
            if (_previousStateData != null)
            {
                return;
            }

            _previousStateData = new EditData(this);
        }

        public async ValueTask EndChangesAsync(CancellationToken token = default)
        {
            if (IsAdded || IsModified)
            {
                // A new quota created without a User cannot be saved.
                if (User == null)
                {
                    throw new InvalidOperationException(Strings.Messages.LicenseQuotaUserNotSetSaveNotAllowed);
                }

                var savedQuota = await _connection.Licenses.UpdateQuotaAsync(User, License, TotalCount, token).ConfigureAwait(continueOnCapturedContext: false);

                // The server's returned record is adopted so that TotalCount matches what was
                // stored, and the flags are cleared so the quota counts as saved.
                _source = savedQuota;
                _totalCount = _source.TotalCount;
                IsAdded = IsModified = false;
            }

            // This is reached even when nothing needed saving; if the save throws, the session
            // stays open.
            _previousStateData = null;
        }

        public void CancelChanges()
        {
            // Only TotalCount is restored, so with a snapshot of 5 after setting 8 it returns to
            // 5, while an assigned User and IsAdded stay as they are.
            if (IsModified)
            {
                _totalCount = _previousStateData.TotalCount;
                IsModified = false;
            }

            _previousStateData = null;
        }

        public async ValueTask DeleteAsync(CancellationToken token = default)
        {
            // Unsaved changes must be committed or cancelled before the quota can be deleted.
            if (IsAdded || IsModified)
            {
                throw new InvalidOperationException(Strings.Messages.ModifiedLicenseQuotaDeleteNotAllowed);
            }

            await _connection.Licenses.DeleteQuotaAsync(UserId, License, token).ConfigureAwait(continueOnCapturedContext: false);
            // This is set only after the server call completes, so a failed delete leaves the
            // quota as it was.
            IsDeleted = true;
        }

        /// <summary>
        /// The snapshot taken by BeginChanges or by the new-quota constructor, holding only
        /// TotalCount.
        /// </summary>
        private class EditData
        {
            public EditData(LicenseQuota quota)
            {
                TotalCount = quota.TotalCount;
            }

            public int TotalCount
            {
                set;
                get;
            }
        }
    }
}
