namespace SelroLia.DOCs.ServerSetup.UI
{
	partial class FullTextSearchConnectionSettingsControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			DevExpress.XtraEditors.LabelControl _serverAddressLabel;
			DevExpress.XtraEditors.LabelControl _userNameLabel;
			DevExpress.XtraEditors.LabelControl _passwordLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FullTextSearchConnectionSettingsControl));
			this._serverAddressEdit = new DevExpress.XtraEditors.TextEdit();
			this._tableLayout = new System.Windows.Forms.TableLayoutPanel();
			this._basicAuthenticationEnabledCheck = new DevExpress.XtraEditors.CheckEdit();
			this._userNameEdit = new DevExpress.XtraEditors.TextEdit();
			this._passwordEdit = new DevExpress.XtraEditors.TextEdit();
			_serverAddressLabel = new DevExpress.XtraEditors.LabelControl();
			_userNameLabel = new DevExpress.XtraEditors.LabelControl();
			_passwordLabel = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this._serverAddressEdit.Properties)).BeginInit();
			this._tableLayout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._basicAuthenticationEnabledCheck.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._userNameEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._passwordEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// _serverAddressLabel
			// 
			resources.ApplyResources(_serverAddressLabel, "_serverAddressLabel");
			_serverAddressLabel.Name = "_serverAddressLabel";
			// 
			// _userNameLabel
			// 
			resources.ApplyResources(_userNameLabel, "_userNameLabel");
			_userNameLabel.Name = "_userNameLabel";
			// 
			// _passwordLabel
			// 
			resources.ApplyResources(_passwordLabel, "_passwordLabel");
			_passwordLabel.Name = "_passwordLabel";
			// 
			// _serverAddressEdit
			// 
			resources.ApplyResources(this._serverAddressEdit, "_serverAddressEdit");
			this._serverAddressEdit.Name = "_serverAddressEdit";
			// 
			// _tableLayout
			// 
			resources.ApplyResources(this._tableLayout, "_tableLayout");
			this._tableLayout.Controls.Add(this._basicAuthenticationEnabledCheck, 0, 1);
			this._tableLayout.Controls.Add(this._serverAddressEdit, 1, 0);
			this._tableLayout.Controls.Add(_serverAddressLabel, 0, 0);
			this._tableLayout.Controls.Add(_userNameLabel, 0, 2);
			this._tableLayout.Controls.Add(this._userNameEdit, 1, 2);
			this._tableLayout.Controls.Add(_passwordLabel, 0, 3);
			this._tableLayout.Controls.Add(this._passwordEdit, 1, 3);
			this._tableLayout.Name = "_tableLayout";
			// 
			// _basicAuthenticationEnabledCheck
			// 
			this._tableLayout.SetColumnSpan(this._basicAuthenticationEnabledCheck, 2);
			resources.ApplyResources(this._basicAuthenticationEnabledCheck, "_basicAuthenticationEnabledCheck");
			this._basicAuthenticationEnabledCheck.Name = "_basicAuthenticationEnabledCheck";
			this._basicAuthenticationEnabledCheck.Properties.Caption = resources.GetString("_basicAuthenticationEnabledCheck.Properties.Caption");
			this._basicAuthenticationEnabledCheck.CheckedChanged += new System.EventHandler(this.OnBasicAuthenticationEnabledChanged);
			// 
			// _userNameEdit
			// 
			resources.ApplyResources(this._userNameEdit, "_userNameEdit");
			this._userNameEdit.Name = "_userNameEdit";
			// 
			// _passwordEdit
			// 
			resources.ApplyResources(this._passwordEdit, "_passwordEdit");
			this._passwordEdit.Name = "_passwordEdit";
			this._passwordEdit.Properties.PasswordChar = '*';
			// 
			// FullTextSearchConnectionSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._tableLayout);
			this.Name = "FullTextSearchConnectionSettingsControl";
			((System.ComponentModel.ISupportInitialize)(this._serverAddressEdit.Properties)).EndInit();
			this._tableLayout.ResumeLayout(false);
			this._tableLayout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._basicAuthenticationEnabledCheck.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._userNameEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._passwordEdit.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private DevExpress.XtraEditors.TextEdit _serverAddressEdit;
		private System.Windows.Forms.TableLayoutPanel _tableLayout;
		private DevExpress.XtraEditors.CheckEdit _basicAuthenticationEnabledCheck;
		private DevExpress.XtraEditors.TextEdit _userNameEdit;
		private DevExpress.XtraEditors.TextEdit _passwordEdit;
	}
}
