namespace SelroLia.DOCs.Converter
{
    partial class cSelectArchiveDestination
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
            this.bReload = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.gArchives = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcArciveName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcReference = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcImport = new DevExpress.XtraGrid.Columns.GridColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gArchives)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // bReload
            // 
            this.bReload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bReload.Location = new System.Drawing.Point(237, 234);
            this.bReload.Name = "bReload";
            this.bReload.Size = new System.Drawing.Size(75, 23);
            this.bReload.TabIndex = 4;
            this.bReload.Text = "Загрузить";
            this.bReload.UseVisualStyleBackColor = true;
            this.bReload.Click += new System.EventHandler(this.bReload_Click);
            // 
            // bSave
            // 
            this.bSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bSave.Location = new System.Drawing.Point(318, 234);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 3;
            this.bSave.Text = "Сохранить";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // gArchives
            // 
            this.gArchives.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gArchives.Location = new System.Drawing.Point(3, 3);
            this.gArchives.MainView = this.gridView1;
            this.gArchives.Name = "gArchives";
            this.gArchives.Size = new System.Drawing.Size(390, 225);
            this.gArchives.TabIndex = 5;
            this.gArchives.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcArciveName,
            this.gcReference,
            this.gcImport});
            this.gridView1.GridControl = this.gArchives;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsCustomization.AllowColumnMoving = false;
            this.gridView1.OptionsCustomization.AllowFilter = false;
            this.gridView1.OptionsCustomization.AllowGroup = false;
            this.gridView1.OptionsCustomization.AllowQuickHideColumns = false;
            this.gridView1.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // gcArciveName
            // 
            this.gcArciveName.Caption = "Наименование архива";
            this.gcArciveName.FieldName = "Name";
            this.gcArciveName.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcArciveName.Name = "gcArciveName";
            this.gcArciveName.OptionsColumn.AllowEdit = false;
            this.gcArciveName.OptionsColumn.ReadOnly = true;
            this.gcArciveName.Visible = true;
            this.gcArciveName.VisibleIndex = 0;
            this.gcArciveName.Width = 202;
            // 
            // gcReference
            // 
            this.gcReference.Caption = "Справочник";
            this.gcReference.FieldName = "DestinationGroup";
            this.gcReference.Name = "gcReference";
            this.gcReference.Visible = true;
            this.gcReference.VisibleIndex = 1;
            this.gcReference.Width = 312;
            // 
            // gcImport
            // 
            this.gcImport.Caption = "Импортировать";
            this.gcImport.FieldName = "Import";
            this.gcImport.Name = "gcImport";
            this.gcImport.Visible = true;
            this.gcImport.VisibleIndex = 2;
            this.gcImport.Width = 93;
            // 
            // cSelectArchiveDestination
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gArchives);
            this.Controls.Add(this.bReload);
            this.Controls.Add(this.bSave);
            this.Name = "cSelectArchiveDestination";
            this.Size = new System.Drawing.Size(396, 260);
            ((System.ComponentModel.ISupportInitialize)(this.gArchives)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bReload;
        private System.Windows.Forms.Button bSave;
        private DevExpress.XtraGrid.GridControl gArchives;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcArciveName;
        private DevExpress.XtraGrid.Columns.GridColumn gcReference;
        private DevExpress.XtraGrid.Columns.GridColumn gcImport;
    }
}
