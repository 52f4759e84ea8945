/*
 * Lets the user choose whether a service runs under a built-in system account picked from a
 * drop-down or under a named user with a password, and moves that choice to and from a
 * ServiceAuthorizationSettings object. SetSettings loads the radio buttons, combo box and text
 * boxes; FillSettings writes them back, reading the chosen type through the private AccountType
 * property; IsModified compares the controls with an earlier settings object; ValidateUsername
 * builds a fresh settings object and tries to impersonate that account. SetSettings, FillSettings
 * and IsModified re-run themselves on the UI thread when called from another thread. A
 * CheckedChanged handler enables only the inputs that belong to the selected mode.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;
using DirectoryServices = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.DirectoryServices;
using SelroLia.DOCs.ServerSetup.Properties;

namespace SelroLia.DOCs.ServerSetup
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

    public partial class ServiceAuthorizationSettingsControl : XtraUserControl
    {
        /// <summary>
        /// Fills the combo with three entries in a fixed order (LocalSystem, NetworkService,
        /// LocalService) and starts in system-account mode with the first entry selected, so
        /// AccountType always finds a selected item.
        /// </summary>
        public ServiceAuthorizationSettingsControl()
        {
            InitializeComponent();

            _cbSystemAccount.Items.Add(new SystemAccountType(ServiceAccount.LocalSystem, Resources.LocalSystemAccountName));
            _cbSystemAccount.Items.Add(new SystemAccountType(ServiceAccount.NetworkService, Resources.NetworkServiceAccountName));
            _cbSystemAccount.Items.Add(new SystemAccountType(ServiceAccount.LocalService, Resources.LocalServiceAccountName));

            _cbSystemAccount.SelectedIndex = 0;
            // Checking this radio button raises OnAccountTypeCheckChanged, which disables the user
            // name and password boxes from the start.
            _rSystemAccount.Checked = true;
        }

        public void SetSettings(ServiceAuthorizationSettings settings)
        {
            // Called from a worker thread, the method re-invokes itself through Invoke and
            // returns, so the controls are only touched on the thread that owns them.
            if (InvokeRequired)
            {
                Invoke(new Action<ServiceAuthorizationSettings>(SetSettings), settings);
                return;
            }

            if (settings.AccountType == ServiceAccount.User)
            {
                _rUserAccount.Checked = true;
                // Resets the combo to its first entry, so switching back to system mode shows
                // LocalSystem rather than an earlier choice.
                _cbSystemAccount.SelectedIndex = 0;
                _tUserName.Text = settings.UserName;
                _tPassword.Text = settings.Password;
            }
            else
            {
                _rSystemAccount.Checked = true;

                // Linear search by enum value; if no item matches, the loop ends without a break
                // and the combo keeps its current selection.
                for (int i = 0; i < _cbSystemAccount.Items.Count; i++)
                {
                    if (((SystemAccountType)_cbSystemAccount.Items[i]).Type == settings.AccountType)
                    {
                        _cbSystemAccount.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        public void FillSettings(ServiceAuthorizationSettings settings)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ServiceAuthorizationSettings>(FillSettings), settings);
                return;
            }

            settings.AccountType = AccountType;

            if (settings.AccountType == ServiceAccount.User)
            {
                settings.UserName = _tUserName.Text;
                settings.Password = _tPassword.Text;
            }
            else
            {
                // System accounts carry no credentials, so the user name becomes an empty string
                // and the password null.
                settings.UserName = string.Empty;
                settings.Password = null;
            }
        }

        public bool ValidateUsername()
        {
            var currentSettings = new ServiceAuthorizationSettings();
            FillSettings(currentSettings);

            // The project's ServiceAccount is cast to System.ServiceProcess.ServiceAccount by its
            // underlying numeric value; a null result from ImpersonateAccount counts as invalid
            // credentials.
            if (DirectoryServices.ImpersonateAccount((System.ServiceProcess.ServiceAccount)currentSettings.AccountType, currentSettings.UserName, currentSettings.Password, false) == null)
            {
                var message = string.Format(Resources.UserNameOrPasswordIsInvalidMessage, currentSettings.UserName);
                XtraMessageBox.Show(ParentForm, message, ParentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        public bool IsModified(ServiceAuthorizationSettings settings)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new Func<ServiceAuthorizationSettings, bool>(IsModified), settings);
            }

            SetupLogger.NLog.Trace("");
            SetupLogger.NLog.Trace("  * Проверка авторизации сервера");

            SetupLogger.NLog.Info($"   - текущая учётная запись:      {AccountType}");
            SetupLogger.NLog.Info("   - текущее имя пользователя:    " + _tUserName.Text);
            SetupLogger.NLog.Info($"   - предыдущая учётная запись:   {settings.AccountType}");
            SetupLogger.NLog.Info("   - предыдущее имя пользователя: " + settings.UserName);
            // Logs only whether the password differs, never the password itself.
            SetupLogger.NLog.Info("   - пароль изменён:              " + DOCs.Common.BoolHelper.AsReadable(settings.Password != _tPassword.Text));
            SetupLogger.NLog.Trace("");

            // True if the account type, the user name or the password differs from the earlier
            // settings; the type is compared first.
            return settings.AccountType != AccountType
                   || !DOCs.Common.ObjectsCompareHelper.EquivalentTo(settings.UserName, _tUserName.Text, false)
                   || !DOCs.Common.ObjectsCompareHelper.EquivalentTo(settings.Password, _tPassword.Text, false);
        }

        /// <summary>
        /// Combo item pairing an account value with its display name; ToString supplies the text
        /// the ComboBox shows.
        /// </summary>
        private class SystemAccountType
        {
            public SystemAccountType(ServiceAccount type, string name)
            {
                _type = type;
                _name = name;
            }

            public ServiceAccount Type
            {
                get { return _type; }
            }

            public override string ToString()
            {
                return _name;
            }

            private readonly ServiceAccount _type;
            private readonly string _name;
        }

        /// <summary>
        /// User when the user radio button is checked; otherwise the Type of the selected combo
        /// item, which the DropDownList style and the constructor's SelectedIndex keep set.
        /// </summary>
        private ServiceAccount AccountType
        {
            get
            {
                if (_rUserAccount.Checked)
                {
                    return ServiceAccount.User;
                }

                var item = (SystemAccountType)_cbSystemAccount.SelectedItem;
                return item.Type;
            }
        }

        /// <summary>
        /// Wired only to the system-account button, but the two radio buttons share a container, so
        /// checking either one unchecks the other and raises this event.
        /// </summary>
        private void OnAccountTypeCheckChanged(object sender, EventArgs e)
        {
            _cbSystemAccount.Enabled = _rSystemAccount.Checked;
            _tUserName.Enabled = _rUserAccount.Checked;
            _tPassword.Enabled = _rUserAccount.Checked;
        }
    }
}
