/*
 * Provides a dialog for choosing between the default unnamed instance and a named one, typed by
 * the user or picked from the installed instances. Changes to the radio buttons, the list and the
 * text box re-enable controls and switch the OK caption between Install and Update. The caption
 * shows Update when the name matches an existing instance, ignoring case. OK validates the name,
 * swaps the inputs for a wait message, raises OkButtunClick synchronously, then closes with
 * DialogResult.OK. Closing with any other result asks for confirmation first. While Initialize
 * runs, _initializing makes the event handlers return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;

namespace SetupInstanceForm
{
    public class SetupInstanceForm : Form
    {
        /// <summary>
        /// Enforced twice: as the text box MaxLength, and again in ValidateDailogData, whose
        /// warning text receives this number.
        /// </summary>
        public const int MaxClientNameLength = 15;

        private bool _initializing;
        /// <summary>
        /// False when no instance is installed. The list then holds only a placeholder row and
        /// stays disabled even in named mode.
        /// </summary>
        public bool _existClientsListBoxEnabled = true;
        private string _currentVersion;
        /// <summary>
        /// A copy of the bound rows, used for name matching. Null leaves the OK caption unchanged
        /// in named mode.
        /// </summary>
        private List<DialogInstance> _existClients;



        public SetupInstanceForm(Instances instances, Parameters parameters)
        {
            Pars = parameters;
            InitializeComponent();

            Text           = String.Format(Resources.Rus.Resources.Caption,      Pars.SourceProductName);
            _headerLabel.Text      = String.Format(Resources.Rus.Resources.Header,       Pars.SourceProductName);
            _descriptionLabel.Text = String.Format(Resources.Rus.Resources.Description,  Pars.SourceProductName);
            _cancelButton.Text = Resources.Rus.Resources.Cancel;
            _defaultClientRadioButton.Text = Resources.Rus.Resources.DefaultInstance;
            _otherClientRadioButton.Text = Resources.Rus.Resources.NotDefaultInstance;
            _warningLabel.Text = Resources.Rus.Resources.WarningText;
            _waitLabel.Text = Resources.Rus.Resources.WaitText;
            
            // A default bitmap is set first; InitializeBackgroundImage below may replace it with a
            // file-loaded one.
            _topPanel.BackgroundImage = Resources.Rus.Resources.IsDialogBitmap;
            _clientNameTextBox.MaxLength = MaxClientNameLength;

            // This must follow the assignment of Pars, because the image path is built from
            // Pars.DestDirectoryInfo.
            InitializeBackgroundImage();

            var instancesData = new List<DialogInstance>();
            if (instances.Count == 0){
                instancesData.Add(new DialogInstance(Resources.Rus.Resources.NoInstalledInstance, ""));
                _existClientsListBoxEnabled = false;
            }
            else{
                foreach (Instance inst in instances){
                    instancesData.Add(new DialogInstance(inst.Name, inst.ProductVersion));
                }
                _existClientsListBoxEnabled = true;
            }
            // This is set before Initialize because RefreshAcceptButtonText reads it to caption OK
            // in default mode.
            IsNoNameInstanceInstalled = Instance.IsInstalled(Pars.SourceProductRegistry, Pars.SourceProductName, Pars.SourceProductPlatform);
            _existClientsListBox.Enabled = _existClientsListBoxEnabled;

            Initialize(Pars.SourceProductVersion, instancesData);

            UseDefaultClient = true;
            // Binding a DataSource can select a row; this asks the list to drop any selection so
            // no instance is preselected.
            SelectedClient = null;
        }


        public bool UseDefaultClient
        {
            get { return _defaultClientRadioButton.Checked; }
            // The two radio buttons share a container and exclude each other, so false is applied
            // by checking the other button.
            private set
            {
                if (value)
                    _defaultClientRadioButton.Checked = true;
                else
                    _otherClientRadioButton.Checked = true;
            }
        }

        public string ClientName
        {
            get { return _clientNameTextBox.Text; }
            private set { _clientNameTextBox.Text = value; }
        }

        public DialogInstance SelectedClient
        {
            // The `as` cast yields null when nothing is selected.
            get { return _existClientsListBox.SelectedItem as DialogInstance; }
            private set { _existClientsListBox.SelectedItem = value; }
        }

        /// <summary>
        /// A null list empties the list box. Otherwise the list is bound as DataSource and also
        /// copied into _existClients. The three refreshes then run with the handlers muted.
        /// </summary>
        public void Initialize(string currentVersion, IEnumerable<DialogInstance> existClients)
        {
            _initializing = true;
            try{
                _currentVersion = currentVersion;

                if (existClients == null){
                    _existClientsListBox.Items.Clear();
                    _existClients = null;
                }
                else{
                    _existClientsListBox.DataSource = existClients;
                    _existClients = new List<DialogInstance>(existClients);
                }

                RefreshVersionText();
                RefreshControlsActivity();
                RefreshAcceptButtonText();
            }
            finally{_initializing = false;}

        }

        /// <summary>
        /// An empty name is accepted only in default mode. A name that is too long gets a length
        /// warning. When an InstanceNamePolicy is set, only ASCII letters, digits and underscore
        /// are allowed; for example, "Shop-1" fails at '-'. A later check overwrites an earlier
        /// message, so a name that is too long and has a bad character reports the bad character.
        /// On failure the text box gets focus, a warning box appears, and the method returns false.
        /// </summary>
        private bool ValidateDailogData()
        {
            string errorMessage = null;

            if (string.IsNullOrEmpty(ClientName)){
                if (!UseDefaultClient)
                    errorMessage = Resources.Rus.Resources.EmptyClientNameWarning;
            }
            else{
                if (ClientName.Length > MaxClientNameLength)
                    errorMessage = String.Format(Resources.Rus.Resources.LongClientNameWarning, MaxClientNameLength);

                if (!string.IsNullOrEmpty(Pars.InstanceNamePolicy))
                {
                    char currentChar;
                    foreach (char symbol in ClientName){
                        currentChar = symbol;
                        if (!(currentChar >= 'a' && currentChar <= 'z') &&
                            !(currentChar >= 'A' && currentChar <= 'Z') &&
                            !(currentChar >= '0' && currentChar <= '9') &&
                            currentChar != '_')
                        {
                            errorMessage = Resources.Rus.Resources.BadClientNameWarning;
                            break;
                        }
                    }
                }
            }
            if (errorMessage == null)
                return true;
            _clientNameTextBox.Select();
            MessageBox.Show(this, errorMessage, Resources.Rus.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Copying the selected name into the text box raises TextChanged, which updates the OK
        /// caption.
        /// </summary>
        private void UpdateClientNameBySelected()
        {
            if (!UseDefaultClient && SelectedClient != null)
                ClientName = SelectedClient.Name;
        }

        private void RefreshControlsActivity()
        {
            // Default mode clears any typed name so it cannot reach validation or the OK handler.
            if (UseDefaultClient){
                _clientNameTextBox.Text           = string.Empty;
                _clientNameTextBox.Enabled        = false;
                _existClientsListBox.Enabled      = false;
            }
            else{
                _clientNameTextBox.Enabled   = true;
                _existClientsListBox.Enabled = _existClientsListBoxEnabled;
            }
        }

        private void RefreshVersionText()
        {
            if (String.IsNullOrEmpty(_currentVersion)){
                _versionTextLabel.Text = String.Empty;
                return;
            }
            _versionTextLabel.Text = String.Format(Resources.Rus.Resources.Version, _currentVersion);
        }

        private void RefreshAcceptButtonText()
        {
            // In default mode the caption reflects whether the unnamed instance is already
            // installed.
            if (UseDefaultClient){

               if(IsNoNameInstanceInstalled)
                   _okButton.Text = Resources.Rus.Resources.Update;
               else
                   _okButton.Text = Resources.Rus.Resources.Install;
               return;
            }

            if (_existClients == null)
                return;
            // Named mode: typing "shop" when "Shop" exists gives Update; an empty or unmatched
            // name gives Install.
            if (!String.IsNullOrEmpty(ClientName) && IsExistClientName(ClientName))
                _okButton.Text = Resources.Rus.Resources.Update;
            else
                _okButton.Text = Resources.Rus.Resources.Install;
        }

        private bool IsExistClientName(string clientName)
        {
            if (_existClients == null)
                return false;

            foreach (DialogInstance client in _existClients)
                if (String.Compare(client.Name, clientName, true) == 0)
                    return true;

            return false;
        }

        public void DisposeBackgroundImage()
        {
            _topPanel.BackgroundImage.Dispose();
        }
        private void InitializeBackgroundImage()
        {
            if (IsLargeFont()){
                try
                {
                    // Any failure, such as a missing file or a null DestDirectoryInfo, falls back
                    // to the embedded bitmap in the catch.
                    _topPanel.BackgroundImage = Image.FromFile(System.IO.Path.Combine(Pars.DestDirectoryInfo.FullName, "Binary", "Bin_IsDialogBitmapBig.bmp.ibd"));
                }
                catch
                {
                    _topPanel.BackgroundImage = Resources.Rus.Resources.IsDialogBitmapBig;
                }

            }
            else{
                try
                {
                    _topPanel.BackgroundImage = Image.FromFile(Path.Combine(Pars.DestDirectoryInfo.FullName, "Binary", "Bin_IsDialogBitmap.bmp.ibd"));
                }
                catch
                {
                    _topPanel.BackgroundImage = Resources.Rus.Resources.IsDialogBitmap;
                }
            }
        }
        /// <summary>
        /// Reads AppliedDPI for the current user; a missing key or value counts as not large. The
        /// percentage uses integer division before becoming a float. For 120 dpi: 12000/96 = 125,
        /// zoom 1.25, true. For 96 dpi: 100, zoom 1.0, false. For 100 dpi: 104, zoom 1.04, still
        /// true.
        /// </summary>
        private bool IsLargeFont()
        {
            var desktop_key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics");
            if (desktop_key == null) return false;
            var applied_dpi = desktop_key.GetValue("AppliedDPI");
            desktop_key.Close();
            if (null == applied_dpi) return false;
            var value = Convert.ToInt32(applied_dpi);
            float percent = value * 100 / 96;
            var zoom = percent / 100f;
            return zoom > 1.0f;
        }




        private void OnDefaultClientRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (_initializing) return;
            // Controls are refreshed first, so default mode clears the text, then the name is
            // refilled from the selection, then the caption is updated.
            RefreshControlsActivity();
            UpdateClientNameBySelected();
            RefreshAcceptButtonText();
        }

        private void OnExistClientsListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_initializing) return;
            UpdateClientNameBySelected();
        }

        private void OnClientNameTextBoxTextChanged(object sender, EventArgs e)
        {
            if (_initializing) return;
            RefreshAcceptButtonText();
        }

        /// <summary>
        /// The inputs are hidden and Update() repaints the wait label before the synchronous
        /// OkButtunClick handler runs, so the message is visible while it works. DialogResult is
        /// set to OK before Close so OnClosing skips the cancel question. When nobody subscribes,
        /// the dialog still closes with OK.
        /// </summary>
        private void OnOkButtonClick(object sender, EventArgs e)
        {
            if (ValidateDailogData()){
                if (OkButtunClick != null){

                    _okButton.Enabled = false;
                    _cancelButton.Enabled = false;
                    _clientNameTextBox.Hide();
                    _otherClientRadioButton.Hide();
                    _defaultClientRadioButton.Hide();
                    _existClientsListBox.Hide();
                    _versionTextLabel.Hide();
                    _waitLabel.Show();
                    this.Update();

                    OkButtunClick(ClientName);
                }
                DialogResult = DialogResult.OK;
                if (ExitForm != null)
                    ExitForm();
                Close();
            }
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            // Close triggers OnClosing; answering No there keeps the dialog open.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // This covers Cancel, Escape and the window's close button alike; only an OK close
            // skips the question.
            if (DialogResult != DialogResult.OK)
            {
                DialogResult cancelResult;
                cancelResult = MessageBox.Show(this, String.Format(Resources.Rus.Resources.CancelSetupQuestion, Pars.SourceProductName), Text, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (cancelResult != DialogResult.Yes)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Without a policy, characters listed in the InvalidCharacters resource are refused with a
        /// warning. With a policy, only ASCII letters, digits, underscore and backspace (0x08)
        /// pass, so deletion still works. ValidateDailogData repeats the policy check on OK.
        /// </summary>
        private void _clientNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (string.IsNullOrEmpty(Pars.InstanceNamePolicy))
            {
                var lstIvalid = Resources.Rus.Resources.InvalidCharacters;
                if (lstIvalid.IndexOf(e.KeyChar) != -1)
                {
                    MessageBox.Show(this, Resources.Rus.Resources.Error_InvalidCharacter, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Handled = true;
                }
                return;
            }
            if (!((e.KeyChar >= 'a' && e.KeyChar <= 'z') ||
                            (e.KeyChar >= 'A' && e.KeyChar <= 'Z') ||
                            (e.KeyChar >= '0' && e.KeyChar <= '9') ||
                            e.KeyChar == '_' ||
                            e.KeyChar == 0x08))
            {
                MessageBox.Show(this, Resources.Rus.Resources.BadClientNameWarning, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null in this class, so only the base disposal runs.
            if (disposing && (components != null)) { components.Dispose();}
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every "Resources.X" text set here is replaced by the constructor. _waitLabel overlaps
        /// the input area and stays hidden until OK is clicked.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SetupInstanceForm));
            _okButton = new Button();
            _cancelButton = new Button();
            _topPanel = new Panel();
            _versionTextLabel = new Label();
            _existClientsListBox = new ListBox();
            _clientNameTextBox = new TextBox();
            _otherClientRadioButton = new RadioButton();
            _defaultClientRadioButton = new RadioButton();
            _warningLabel = new Label();
            _descriptionLabel = new Label();
            _headerLabel = new Label();
            _waitLabel = new Label();
            _bottomPanel = new Panel();
            _topPanel.SuspendLayout();
            _bottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Font = new Font("Microsoft Sans Serif", 8F);
            _okButton.Location = new Point(320, 9);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(80, 22);
            _okButton.TabIndex = 0;
            _okButton.Text = "Resources.Install";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += OnOkButtonClick;
            // 
            // cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Font = new Font("Microsoft Sans Serif", 8F);
            _cancelButton.Location = new Point(406, 9);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new Size(80, 22);
            _cancelButton.TabIndex = 1;
            _cancelButton.Text = "Resources.Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            _cancelButton.Click += OnCancelButtonClick;
            // 
            // topPanel
            // 
            _topPanel.BackgroundImageLayout = ImageLayout.Stretch;
            _topPanel.BorderStyle = BorderStyle.FixedSingle;
            _topPanel.Controls.Add(_versionTextLabel);
            _topPanel.Controls.Add(_existClientsListBox);
            _topPanel.Controls.Add(_clientNameTextBox);
            _topPanel.Controls.Add(_otherClientRadioButton);
            _topPanel.Controls.Add(_defaultClientRadioButton);
            _topPanel.Controls.Add(_warningLabel);
            _topPanel.Controls.Add(_descriptionLabel);
            _topPanel.Controls.Add(_headerLabel);
            _topPanel.Controls.Add(_waitLabel);
            _topPanel.Dock = DockStyle.Fill;
            _topPanel.Location = new Point(0, 0);
            _topPanel.Name = "_topPanel";
            _topPanel.Size = new Size(500, 314);
            _topPanel.TabIndex = 2;
            // 
            // versionTextLabel
            // 
            _versionTextLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            _versionTextLabel.BackColor = Color.Transparent;
            _versionTextLabel.Font = new Font("Tahoma", 8F);
            _versionTextLabel.Location = new Point(172, 294);
            _versionTextLabel.Name = "_versionTextLabel";
            _versionTextLabel.Size = new Size(317, 17);
            _versionTextLabel.TabIndex = 8;
            _versionTextLabel.Text = "Resources.Version";
            _versionTextLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // existClientsListBox
            // 
            _existClientsListBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
                        | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            _existClientsListBox.Font = new Font("Tahoma", 8F);
            _existClientsListBox.FormattingEnabled = true;
            _existClientsListBox.IntegralHeight = false;
            _existClientsListBox.Location = new Point(171, 174);
            _existClientsListBox.Name = "_existClientsListBox";
            _existClientsListBox.Size = new Size(318, 87);
            _existClientsListBox.TabIndex = 7;
            _existClientsListBox.SelectedIndexChanged += OnExistClientsListBoxSelectedIndexChanged;
            // 
            // clientNameTextBox
            // 
            _clientNameTextBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            _clientNameTextBox.Font = new Font("Tahoma", 8F);
            _clientNameTextBox.Location = new Point(171, 148);
            _clientNameTextBox.Name = "_clientNameTextBox";
            _clientNameTextBox.Size = new Size(318, 20);
            _clientNameTextBox.TabIndex = 4;
            _clientNameTextBox.TextChanged += OnClientNameTextBoxTextChanged;
            _clientNameTextBox.KeyPress += _clientNameTextBox_KeyPress;
            // 
            // otherClientRadioButton
            // 
            _otherClientRadioButton.AutoSize = true;
            _otherClientRadioButton.BackColor = Color.Transparent;
            _otherClientRadioButton.Font = new Font("Tahoma", 8F);
            _otherClientRadioButton.ImeMode = ImeMode.NoControl;
            _otherClientRadioButton.Location = new Point(171, 125);
            _otherClientRadioButton.Name = "_otherClientRadioButton";
            _otherClientRadioButton.Size = new Size(173, 17);
            _otherClientRadioButton.TabIndex = 3;
            _otherClientRadioButton.Text = "Resources.NotDefaultInstance";
            _otherClientRadioButton.UseVisualStyleBackColor = false;
            // 
            // defaultClientRadioButton
            // 
            _defaultClientRadioButton.AutoSize = true;
            _defaultClientRadioButton.BackColor = Color.Transparent;
            _defaultClientRadioButton.Checked = true;
            _defaultClientRadioButton.Font = new Font("Tahoma", 8F);
            _defaultClientRadioButton.Location = new Point(171, 102);
            _defaultClientRadioButton.Name = "_defaultClientRadioButton";
            _defaultClientRadioButton.Size = new Size(156, 17);
            _defaultClientRadioButton.TabIndex = 2;
            _defaultClientRadioButton.TabStop = true;
            _defaultClientRadioButton.Text = "Resources.DefaultInstance";
            _defaultClientRadioButton.UseVisualStyleBackColor = false;
            _defaultClientRadioButton.CheckedChanged += OnDefaultClientRadioButtonCheckedChanged;
            // 
            // warningLabel
            // 
            _warningLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            _warningLabel.BackColor = Color.Transparent;
            _warningLabel.Font = new Font("Tahoma", 8F);
            _warningLabel.ImeMode = ImeMode.NoControl;
            _warningLabel.Location = new Point(168, 263);
            _warningLabel.Name = "_warningLabel";
            _warningLabel.Size = new Size(322, 30);
            _warningLabel.TabIndex = 6;
            _warningLabel.Text = "Resources.WarningText";
            _warningLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // descriptionLabel
            // 
            _descriptionLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            _descriptionLabel.BackColor = Color.Transparent;
            _descriptionLabel.Font = new Font("Tahoma", 8F);
            _descriptionLabel.Location = new Point(169, 64);
            _descriptionLabel.Name = "_descriptionLabel";
            _descriptionLabel.Size = new Size(320, 33);
            _descriptionLabel.TabIndex = 1;
            _descriptionLabel.Text = "Resources.Description";
            _descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // headerLabel
            // 
            _headerLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            _headerLabel.BackColor = Color.Transparent;
            _headerLabel.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            _headerLabel.Location = new Point(170, 0);
            _headerLabel.Name = "_headerLabel";
            _headerLabel.Size = new Size(301, 59);
            _headerLabel.TabIndex = 0;
            _headerLabel.Text = "Resources.Header";
            _headerLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _waitLabel
            // 
            _waitLabel.BackColor = System.Drawing.Color.Transparent;
            _waitLabel.Font = new System.Drawing.Font("Tahoma", 8F);
            _waitLabel.Location = new System.Drawing.Point(170, 125);
            _waitLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            _waitLabel.Name = "_waitLabel";
            _waitLabel.Size = new System.Drawing.Size(318, 102);
            _waitLabel.TabIndex = 9;
            _waitLabel.Text = "Resources.WaitText";
            _waitLabel.Visible = false;
            // 
            // _bottomPanel
            // 
            _bottomPanel.Controls.Add(_okButton);
            _bottomPanel.Controls.Add(_cancelButton);
            _bottomPanel.Dock = DockStyle.Bottom;
            _bottomPanel.Location = new Point(0, 314);
            _bottomPanel.Name = "_bottomPanel";
            _bottomPanel.Size = new Size(500, 40);
            _bottomPanel.TabIndex = 3;
            // 
            // SetupInstanceForm
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = _cancelButton;
            ClientSize = new Size(500, 354);
            Controls.Add(_topPanel);
            Controls.Add(_bottomPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SetupInstanceForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Resources.Caption";
            _topPanel.ResumeLayout(false);
            _topPanel.PerformLayout();
            _bottomPanel.ResumeLayout(false);
            ResumeLayout(false);

        }

        private IContainer components = null;
        private Button _okButton;
        private Button _cancelButton;
        private Panel _topPanel;
        private Panel _bottomPanel;
        private TextBox _clientNameTextBox;
        private RadioButton _otherClientRadioButton;
        private RadioButton _defaultClientRadioButton;
        private Label _warningLabel;
        private Label _descriptionLabel;
        private Label _headerLabel;
        private ListBox _existClientsListBox;
        private Label _versionTextLabel;
        private Label _waitLabel;

        /// <summary>
        /// The same Parameters instance Program holds; the form reads names, paths and
        /// InstanceNamePolicy from it.
        /// </summary>
        private Parameters Pars;
        private bool IsNoNameInstanceInstalled;
        /// <summary>
        /// Raised with the chosen name before the dialog sets its result and closes.
        /// </summary>
        public event OkButtunClickDelegate OkButtunClick;
        public event ExitFormDelegate ExitForm;
    }
}
