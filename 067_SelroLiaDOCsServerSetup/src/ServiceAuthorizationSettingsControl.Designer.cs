namespace SelroLia.DOCs.ServerSetup
{
    partial class ServiceAuthorizationSettingsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceAuthorizationSettingsControl));
            this._rSystemAccount = new System.Windows.Forms.RadioButton();
            this._rUserAccount = new System.Windows.Forms.RadioButton();
            this._cbSystemAccount = new System.Windows.Forms.ComboBox();
            this._tUserName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._tPassword = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _rSystemAccount
            // 
            resources.ApplyResources(this._rSystemAccount, "_rSystemAccount");
            this._rSystemAccount.Name = "_rSystemAccount";
            this._rSystemAccount.TabStop = true;
            this._rSystemAccount.UseVisualStyleBackColor = true;
            this._rSystemAccount.CheckedChanged += new System.EventHandler(this.OnAccountTypeCheckChanged);
            // 
            // _rUserAccount
            // 
            resources.ApplyResources(this._rUserAccount, "_rUserAccount");
            this._rUserAccount.Name = "_rUserAccount";
            this._rUserAccount.TabStop = true;
            this._rUserAccount.UseVisualStyleBackColor = true;
            // 
            // _cbSystemAccount
            // 
            resources.ApplyResources(this._cbSystemAccount, "_cbSystemAccount");
            this._cbSystemAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbSystemAccount.FormattingEnabled = true;
            this._cbSystemAccount.Name = "_cbSystemAccount";
            // 
            // _tUserName
            // 
            resources.ApplyResources(this._tUserName, "_tUserName");
            this._tUserName.Name = "_tUserName";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _tPassword
            // 
            resources.ApplyResources(this._tPassword, "_tPassword");
            this._tPassword.Name = "_tPassword";
            // 
            // ServiceAuthorizationSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("ServiceAuthorizationSettingsControl.Appearance.BackColor")));
            this.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("ServiceAuthorizationSettingsControl.Appearance.GradientMode")));
            this.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("ServiceAuthorizationSettingsControl.Appearance.Image")));
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tPassword);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._tUserName);
            this.Controls.Add(this._cbSystemAccount);
            this.Controls.Add(this._rUserAccount);
            this.Controls.Add(this._rSystemAccount);
            this.Controls.Add(label1);
            this.Name = "ServiceAuthorizationSettingsControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.RadioButton _rSystemAccount;
        private System.Windows.Forms.RadioButton _rUserAccount;
        private System.Windows.Forms.ComboBox _cbSystemAccount;
        private System.Windows.Forms.TextBox _tUserName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox _tPassword;
    }
}
