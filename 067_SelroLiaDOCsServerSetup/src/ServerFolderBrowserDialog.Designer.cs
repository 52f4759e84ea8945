namespace SelroLia.DOCs.ServerSetup
{
    partial class ServerFolderBrowserDialog
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.PanelControl _bottomPanel;
        private DevExpress.XtraEditors.PanelControl _topPannel;
        private DevExpress.XtraTreeList.TreeList _folderTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn _folderTreeNameColumn;
        private System.Windows.Forms.ImageList _iconImages;
        private DevExpress.XtraEditors.TextEdit _pathEdit;
        private System.Windows.Forms.Button _newFolderButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DevExpress.XtraEditors.LabelControl _pathLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerFolderBrowserDialog));
            this._bottomPanel = new DevExpress.XtraEditors.PanelControl();
            this._newFolderButton = new System.Windows.Forms.Button();
            this._pathEdit = new DevExpress.XtraEditors.TextEdit();
            this._topPannel = new DevExpress.XtraEditors.PanelControl();
            this._folderTree = new DevExpress.XtraTreeList.TreeList();
            this._folderTreeNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this._iconImages = new System.Windows.Forms.ImageList();
            _pathLabel = new DevExpress.XtraEditors.LabelControl();
            System.Windows.Forms.Button _cancelButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Button _okButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._bottomPanel)).BeginInit();
            this._bottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._topPannel)).BeginInit();
            this._topPannel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._folderTree)).BeginInit();
            this.SuspendLayout();
            // 
            // _pathLabel
            // 
            resources.ApplyResources(_pathLabel, "_pathLabel");
            _pathLabel.Name = "_pathLabel";
            // 
            // _cancelButton
            // 
            resources.ApplyResources(_cancelButton, "_cancelButton");
            _cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancelButton.Name = "_cancelButton";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            resources.ApplyResources(_okButton, "_okButton");
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _okButton.Name = "_okButton";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _bottomPanel
            // 
            this._bottomPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._bottomPanel.Controls.Add(this._newFolderButton);
            this._bottomPanel.Controls.Add(this._pathEdit);
            this._bottomPanel.Controls.Add(_pathLabel);
            this._bottomPanel.Controls.Add(_cancelButton);
            this._bottomPanel.Controls.Add(_okButton);
            resources.ApplyResources(this._bottomPanel, "_bottomPanel");
            this._bottomPanel.Name = "_bottomPanel";
            // 
            // _newFolderButton
            // 
            resources.ApplyResources(this._newFolderButton, "_newFolderButton");
            this._newFolderButton.Name = "_newFolderButton";
            this._newFolderButton.UseVisualStyleBackColor = true;
            this._newFolderButton.Click += new System.EventHandler(this.newFolderButton_Click);
            // 
            // _pathEdit
            // 
            resources.ApplyResources(this._pathEdit, "_pathEdit");
            this._pathEdit.Name = "_pathEdit";
            this._pathEdit.Properties.ReadOnly = true;
            // 
            // _topPannel
            // 
            this._topPannel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._topPannel.Controls.Add(this._folderTree);
            resources.ApplyResources(this._topPannel, "_topPannel");
            this._topPannel.Name = "_topPannel";
            // 
            // _folderTree
            // 
            this._folderTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
                this._folderTreeNameColumn});
            resources.ApplyResources(this._folderTree, "_folderTree");
            this._folderTree.Name = "_folderTree";
            this._folderTree.OptionsBehavior.Editable = false;
            this._folderTree.OptionsView.ShowColumns = false;
            this._folderTree.StateImageList = this._iconImages;
            this._folderTree.GetStateImage += new DevExpress.XtraTreeList.GetStateImageEventHandler(this.folderTree_GetStateImage);
            this._folderTree.GetNodeDisplayValue += new DevExpress.XtraTreeList.GetNodeDisplayValueEventHandler(this.folderTree_GetNodeDisplayValue);
            this._folderTree.BeforeExpand += new DevExpress.XtraTreeList.BeforeExpandEventHandler(this.folderTree_BeforeExpand);
            this._folderTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.folderTree_FocusedNodeChanged);
            // 
            // _folderTreeNameColumn
            // 
            resources.ApplyResources(this._folderTreeNameColumn, "_folderTreeNameColumn");
            this._folderTreeNameColumn.FieldName = "Name";
            this._folderTreeNameColumn.Name = "_folderTreeNameColumn";
            this._folderTreeNameColumn.OptionsColumn.AllowEdit = false;
            this._folderTreeNameColumn.OptionsColumn.AllowMove = false;
            // 
            // _iconImages
            // 
            this._iconImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_iconImages.ImageStream")));
            this._iconImages.TransparentColor = System.Drawing.Color.Teal;
            this._iconImages.Images.SetKeyName(0, "ClientViewReference.ico");
            this._iconImages.Images.SetKeyName(1, "FileServerReference.ico");
            this._iconImages.Images.SetKeyName(2, "FolderClosed.ico");
            this._iconImages.Images.SetKeyName(3, "FolderOpen.ico");
            // 
            // ServerFolderBrowserDialog
            // 
            this.AcceptButton = _okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = _cancelButton;
            this.Controls.Add(this._topPannel);
            this.Controls.Add(this._bottomPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerFolderBrowserDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Load += new System.EventHandler(this.ServerFolderBrowserDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this._bottomPanel)).EndInit();
            this._bottomPanel.ResumeLayout(false);
            this._bottomPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._topPannel)).EndInit();
            this._topPannel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._folderTree)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
