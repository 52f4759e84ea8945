/*
 * Edits the connection settings for a full-text search server: its address and optional basic
 * authentication with a user name and password. SetSettings copies a settings object into the
 * editors, and GetSettings builds a new one from them, including a new credentials object each
 * time. ValidateFields reports the first missing required value. The basic-authentication checkbox
 * enables or disables the two credential editors.
 */
using System;
using System.Windows.Forms;

using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.ServerSetup.Properties;

namespace SelroLia.DOCs.ServerSetup.UI
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

    public partial class FullTextSearchConnectionSettingsControl : DevExpress.XtraEditors.XtraUserControl
    {
        public FullTextSearchConnectionSettingsControl()
        {
            InitializeComponent();
        }

        public void SetSettings( FullTextSearchConnectionSettings settings )
        {
            ServerAddress = settings.ServerAddress;
            BasicAuthenticationEnabled = settings.BasicAuthenticationEnabled;

            UserName = settings.BasicAuthenticationCredentials.UserName;
            Password = settings.BasicAuthenticationCredentials.Password;

            // Syncs the credential editors' enabled state with the loaded flag here as well as in
            // the checkbox handler.
            RefreshCredentialsAvailability();
        }

        public FullTextSearchConnectionSettings GetSettings()
        {
            var settings = new FullTextSearchConnectionSettings();

            settings.ServerAddress = ServerAddress;
            settings.BasicAuthenticationEnabled = BasicAuthenticationEnabled;

            // The user name and password are kept even when basic authentication is off, so they
            // survive turning the checkbox off and on again.
            settings.BasicAuthenticationCredentials = new BasicAuthenticationCredentials
            {
                UserName = UserName,
                Password = Password
            };

            return settings;
        }

        /// <summary>
        /// Returns the message for the first failed check, or null when all pass; the address is
        /// checked before the user name. An empty password is accepted, and the user name is
        /// required only when basic authentication is on.
        /// </summary>
        public string ValidateFields()
        {
            if( string.IsNullOrEmpty( ServerAddress ) )
            {
                return Resources.FullTextSearchServerAddressNotSet;
            }

            if( BasicAuthenticationEnabled && string.IsNullOrEmpty( UserName ) )
            {
                return Resources.ElasticsearchAccountUserNameNotSet;
            }

            return null;
        }

        private void OnBasicAuthenticationEnabledChanged( object sender, EventArgs e )
        {
            RefreshCredentialsAvailability();
        }

        private void RefreshCredentialsAvailability()
        {
            bool isEnabled = BasicAuthenticationEnabled;

            _userNameEdit.Enabled = isEnabled;
            _passwordEdit.Enabled = isEnabled;
        }

        /// <summary>
        /// These properties read and write the editors' current values directly, so callers always
        /// see what is on screen.
        /// </summary>
        private string ServerAddress
        {
            get => _serverAddressEdit.Text;
            set => _serverAddressEdit.Text = value;
        }

        private bool BasicAuthenticationEnabled
        {
            get => _basicAuthenticationEnabledCheck.Checked;
            set => _basicAuthenticationEnabledCheck.Checked = value;
        }

        private string UserName
        {
            get => _userNameEdit.Text;
            set => _userNameEdit.Text = value;
        }

        private string Password
        {
            get => _passwordEdit.Text;
            set => _passwordEdit.Text = value;
        }
    }
}
