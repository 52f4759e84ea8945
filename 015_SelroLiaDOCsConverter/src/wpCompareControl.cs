/*
 * Shows a two-tab editor in which the user maps the source classes and parameters held by a
 * ComareRefrence object onto new ones. Its grids are bound directly to that object's
 * CompareClasses and CompareParameters lists. After the designer layout is built, the constructor
 * attaches combo-box and check-box editors whose items are filled from the same object, so edits
 * made in the grids go straight into its row objects. Saving and reloading are passed to that
 * object, and the control keeps no copy of the mapping.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using SelroLia.DOCs.Converter.Legacy;
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Base;

namespace SelroLia.DOCs.Converter
{
	/// <summary>
	/// Control for mapping source classes and parameters to new ones.
	/// </summary>
	public class wpCompareControl : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// The editor factories and event handlers below all read this field, so it must be set
		/// before any editor is created.
		/// </summary>
		private ComareRefrence _compare = null;
        private System.ComponentModel.IContainer components;
		private DevExpress.XtraGrid.Columns.GridColumn gridAction;
		private DevExpress.XtraGrid.Columns.GridColumn newClass;
		private DevExpress.XtraGrid.Columns.GridColumn OldClass;
		private DevExpress.XtraGrid.GridControl gridControl1;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private DevExpress.XtraEditors.PanelControl panelControl1;
		private DevExpress.XtraEditors.PanelControl panelControl2;
		private DevExpress.XtraEditors.PanelControl panelControl3;
		private System.Windows.Forms.Button bSave;
		private DevExpress.XtraTab.XtraTabControl xtraTab;
		private DevExpress.XtraTab.XtraTabPage xtraTabClasses;
		private DevExpress.XtraGrid.GridControl gClasses;
		private DevExpress.XtraGrid.Views.Grid.GridView gViewClasses;
		private DevExpress.XtraGrid.Columns.GridColumn gcSourceClass;
		private DevExpress.XtraGrid.Columns.GridColumn gcDestinationClass;
		private DevExpress.XtraGrid.Columns.GridColumn gcClassAction;
		private DevExpress.XtraTab.XtraTabPage xtraTabParameters;
		private DevExpress.XtraGrid.GridControl gParameters;
		private DevExpress.XtraGrid.Views.Grid.GridView gVParameters;
		private DevExpress.XtraGrid.Columns.GridColumn gcOldParameter;
		private DevExpress.XtraGrid.Columns.GridColumn gcNewParameter;
		private DevExpress.XtraGrid.Columns.GridColumn gcParameterAction;
		private System.Windows.Forms.Button bReload;

		public wpCompareControl(ComareRefrence compare)
		{
			_compare = compare;
			// This must run before any grid or column is touched, because those objects are only
			// created inside InitializeComponent.
			InitializeComponent();
			gClasses.DataSource = _compare.CompareClasses;

			// The drop-down items are read from _compare at this moment, so classes or parameters
			// added to it later do not appear in the editors.
			gcDestinationClass.ColumnEdit = this.CreateNewClassesComboBox();
			gcClassAction.ColumnEdit = CreateImportCheckBox();
			gcParameterAction.ColumnEdit = CreateActionComboBox();
			gcNewParameter.ColumnEdit = this.CreateNewParametersComboBox();
			gParameters.DataSource = compare.CompareParameters;
			// For any other IsVisible value both tabs stay visible; the grid on a hidden tab is
			// still bound to its list.
			if (_compare.IsVisible == ShowInterfaceType.OnlyParameters)
				xtraTabClasses.PageVisible = false;

			if (_compare.IsVisible == ShowInterfaceType.OnlyClasses)
				xtraTabParameters.PageVisible = false;
	
			gViewClasses.BestFitColumns();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
			this.gridAction = new DevExpress.XtraGrid.Columns.GridColumn();
			this.newClass = new DevExpress.XtraGrid.Columns.GridColumn();
			this.OldClass = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridControl1 = new DevExpress.XtraGrid.GridControl();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
			this.xtraTab = new DevExpress.XtraTab.XtraTabControl();
			this.xtraTabClasses = new DevExpress.XtraTab.XtraTabPage();
			this.gClasses = new DevExpress.XtraGrid.GridControl();
			this.gViewClasses = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gcSourceClass = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gcClassAction = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gcDestinationClass = new DevExpress.XtraGrid.Columns.GridColumn();
			this.xtraTabParameters = new DevExpress.XtraTab.XtraTabPage();
			this.gParameters = new DevExpress.XtraGrid.GridControl();
			this.gVParameters = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gcOldParameter = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gcParameterAction = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gcNewParameter = new DevExpress.XtraGrid.Columns.GridColumn();
			this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
			this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
			this.bReload = new System.Windows.Forms.Button();
			this.bSave = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
			this.panelControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.xtraTab)).BeginInit();
			this.xtraTab.SuspendLayout();
			this.xtraTabClasses.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gClasses)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gViewClasses)).BeginInit();
			this.xtraTabParameters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gParameters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gVParameters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
			this.panelControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
			this.panelControl3.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridAction
			// 
			this.gridAction.Caption = "Действие";
			this.gridAction.Name = "gridAction";
			this.gridAction.Visible = true;
			this.gridAction.VisibleIndex = 2;
			// 
			// newClass
			// 
			this.newClass.Caption = "Новый класс";
			this.newClass.Name = "newClass";
			this.newClass.Visible = true;
			this.newClass.VisibleIndex = 1;
			// 
			// OldClass
			// 
			this.OldClass.Caption = "Исходный класс";
			this.OldClass.Name = "OldClass";
			this.OldClass.Visible = true;
			this.OldClass.VisibleIndex = 0;
			// 
			// gridControl1
			// 
			this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControl1.Location = new System.Drawing.Point(0, 0);
			this.gridControl1.MainView = this.gridView1;
			this.gridControl1.Name = "gridControl1";
			this.gridControl1.Size = new System.Drawing.Size(619, 270);
			this.gridControl1.TabIndex = 1;
			this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
			// 
			// gridView1
			// 
			this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.OldClass,
            this.newClass,
            this.gridAction});
			this.gridView1.GridControl = this.gridControl1;
			this.gridView1.Name = "gridView1";
			// 
			// panelControl1
			// 
			this.panelControl1.Controls.Add(this.xtraTab);
			this.panelControl1.Controls.Add(this.panelControl2);
			this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelControl1.Location = new System.Drawing.Point(0, 0);
			this.panelControl1.Name = "panelControl1";
			this.panelControl1.Size = new System.Drawing.Size(776, 364);
			this.panelControl1.TabIndex = 0;
			// 
			// xtraTab
			// 
			this.xtraTab.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xtraTab.Location = new System.Drawing.Point(2, 2);
			this.xtraTab.Name = "xtraTab";
			this.xtraTab.SelectedTabPage = this.xtraTabClasses;
			this.xtraTab.Size = new System.Drawing.Size(772, 325);
			this.xtraTab.TabIndex = 6;
			this.xtraTab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabClasses,
            this.xtraTabParameters});
			// 
			// xtraTabClasses
			// 
			this.xtraTabClasses.Controls.Add(this.gClasses);
			this.xtraTabClasses.Name = "xtraTabClasses";
			this.xtraTabClasses.Size = new System.Drawing.Size(766, 298);
			this.xtraTabClasses.Text = "Классы";
			// 
			// gClasses
			// 
			this.gClasses.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gClasses.Location = new System.Drawing.Point(0, 0);
			this.gClasses.MainView = this.gViewClasses;
			this.gClasses.Name = "gClasses";
			this.gClasses.Size = new System.Drawing.Size(766, 298);
			this.gClasses.TabIndex = 1;
			this.gClasses.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gViewClasses});
			// 
			// gViewClasses
			// 
			this.gViewClasses.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcSourceClass,
            this.gcClassAction,
            this.gcDestinationClass});
			this.gViewClasses.GridControl = this.gClasses;
			this.gViewClasses.Name = "gViewClasses";
			this.gViewClasses.OptionsView.ShowGroupExpandCollapseButtons = false;
			this.gViewClasses.OptionsView.ShowGroupPanel = false;
			// 
			// gcSourceClass
			// 
			this.gcSourceClass.Caption = "Исходный класс";
			this.gcSourceClass.FieldName = "OldClass";
			this.gcSourceClass.Name = "gcSourceClass";
			this.gcSourceClass.OptionsColumn.AllowEdit = false;
			this.gcSourceClass.OptionsColumn.AllowFocus = false;
			this.gcSourceClass.UnboundType = DevExpress.Data.UnboundColumnType.Object;
			this.gcSourceClass.Visible = true;
			this.gcSourceClass.VisibleIndex = 0;
			// 
			// gcClassAction
			// 
			this.gcClassAction.Caption = "Импортировать";
			this.gcClassAction.FieldName = "UseClass";
			this.gcClassAction.Name = "gcClassAction";
			this.gcClassAction.Visible = true;
			this.gcClassAction.VisibleIndex = 1;
			// 
			// gcDestinationClass
			// 
			this.gcDestinationClass.Caption = "Новый класс";
			this.gcDestinationClass.FieldName = "NewClass";
			this.gcDestinationClass.Name = "gcDestinationClass";
			this.gcDestinationClass.UnboundType = DevExpress.Data.UnboundColumnType.Object;
			this.gcDestinationClass.Visible = true;
			this.gcDestinationClass.VisibleIndex = 2;
			// 
			// xtraTabParameters
			// 
			this.xtraTabParameters.Controls.Add(this.gParameters);
			this.xtraTabParameters.Name = "xtraTabParameters";
			this.xtraTabParameters.Size = new System.Drawing.Size(766, 298);
			this.xtraTabParameters.Text = "Параметры";
			// 
			// gParameters
			// 
			this.gParameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gParameters.Location = new System.Drawing.Point(0, 0);
			this.gParameters.MainView = this.gVParameters;
			this.gParameters.Name = "gParameters";
			this.gParameters.Size = new System.Drawing.Size(766, 298);
			this.gParameters.TabIndex = 2;
			this.gParameters.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gVParameters});
			// 
			// gVParameters
			// 
			this.gVParameters.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcOldParameter,
            this.gcParameterAction,
            this.gcNewParameter});
			this.gVParameters.GridControl = this.gParameters;
			this.gVParameters.Name = "gVParameters";
			this.gVParameters.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gVParameters_CustomUnboundColumnData);
			// 
			// gcOldParameter
			// 
			this.gcOldParameter.Caption = "Исходный параметр";
			this.gcOldParameter.FieldName = "OldParameter";
			this.gcOldParameter.Name = "gcOldParameter";
			this.gcOldParameter.OptionsColumn.AllowEdit = false;
			this.gcOldParameter.OptionsColumn.AllowFocus = false;
			this.gcOldParameter.UnboundType = DevExpress.Data.UnboundColumnType.Object;
			this.gcOldParameter.Visible = true;
			this.gcOldParameter.VisibleIndex = 0;
			// 
			// gcParameterAction
			// 
			this.gcParameterAction.Caption = "Действие";
			this.gcParameterAction.FieldName = "Import";
			this.gcParameterAction.Name = "gcParameterAction";
			this.gcParameterAction.Visible = true;
			this.gcParameterAction.VisibleIndex = 1;
			// 
			// gcNewParameter
			// 
			this.gcNewParameter.Caption = "Новый параметр";
			this.gcNewParameter.DisplayFormat.FormatString = "Caption";
			this.gcNewParameter.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
			this.gcNewParameter.FieldName = "NewParameter";
			this.gcNewParameter.Name = "gcNewParameter";
			this.gcNewParameter.UnboundType = DevExpress.Data.UnboundColumnType.Object;
			this.gcNewParameter.Visible = true;
			this.gcNewParameter.VisibleIndex = 2;
			// 
			// panelControl2
			// 
			this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelControl2.Controls.Add(this.panelControl3);
			this.panelControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelControl2.Location = new System.Drawing.Point(2, 327);
			this.panelControl2.Name = "panelControl2";
			this.panelControl2.Size = new System.Drawing.Size(772, 35);
			this.panelControl2.TabIndex = 0;
			// 
			// panelControl3
			// 
			this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelControl3.Controls.Add(this.bReload);
			this.panelControl3.Controls.Add(this.bSave);
			this.panelControl3.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelControl3.Location = new System.Drawing.Point(602, 0);
			this.panelControl3.Name = "panelControl3";
			this.panelControl3.Size = new System.Drawing.Size(170, 35);
			this.panelControl3.TabIndex = 0;
			// 
			// bReload
			// 
			this.bReload.Location = new System.Drawing.Point(9, 6);
			this.bReload.Name = "bReload";
			this.bReload.Size = new System.Drawing.Size(75, 23);
			this.bReload.TabIndex = 2;
			this.bReload.Text = "Загрузить";
			this.bReload.UseVisualStyleBackColor = true;
			this.bReload.Click += new System.EventHandler(this.bReload_Click);
			// 
			// bSave
			// 
			this.bSave.Location = new System.Drawing.Point(90, 6);
			this.bSave.Name = "bSave";
			this.bSave.Size = new System.Drawing.Size(75, 23);
			this.bSave.TabIndex = 1;
			this.bSave.Text = "Сохранить";
			this.bSave.UseVisualStyleBackColor = true;
			this.bSave.Click += new System.EventHandler(this.bSave_Click);
			// 
			// wpCompareControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelControl1);
			this.Name = "wpCompareControl";
			this.Size = new System.Drawing.Size(776, 364);
			((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
			this.panelControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.xtraTab)).EndInit();
			this.xtraTab.ResumeLayout(false);
			this.xtraTabClasses.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gClasses)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gViewClasses)).EndInit();
			this.xtraTabParameters.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gParameters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gVParameters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
			this.panelControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
			this.panelControl3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private DevExpress.XtraEditors.Repository.RepositoryItem CreateImportCheckBox()
		{
			DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit o = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			o.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Standard;
			return o;
		}

		private DevExpress.XtraEditors.Repository.RepositoryItem CreateActionComboBox()
		{
			// The text editor is disabled, so the user can only pick one of the three listed
			// SourceImport values.
			RepositoryItemComboBox comboBox = new RepositoryItemComboBox()
			{
				TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor,
				Items =
				{
					new DevExpress.XtraEditors.Controls.ComboBoxItem(SourceImport.auto),
					new DevExpress.XtraEditors.Controls.ComboBoxItem(SourceImport.intoExisting),
					new DevExpress.XtraEditors.Controls.ComboBoxItem(SourceImport.skip)
				}
			};
			return comboBox;
		}
                
		private DevExpress.XtraEditors.Repository.RepositoryItem CreateNewClassesComboBox()
		{
			var comboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			comboBox.TextEditStyle= DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			// Abstract classes are left out, and the list is sorted, so the drop-down order does
			// not follow the order of NewClasses().
			comboBox.Sorted = true;
			
			foreach (SelroLia.DOCs.Data.ClassObject classObj in _compare.NewClasses())
			{
				if (!classObj.Abstract)
					comboBox.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem(classObj));
			}

			return comboBox;
		}

		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox CreateNewParametersComboBox()
		{
			var comboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			comboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			foreach (SelroLia.DOCs.Data.ParameterInfo paramInfo in _compare.NewParameters())
			{
				// Each item wraps the parameter together with _compare.Groups instead of holding
				// the bare ParameterInfo; the items are not sorted and keep the order of
				// NewParameters().
				comboBox.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem(new ComareRefrence.ParameterInfoCaption(paramInfo, _compare.Groups)));
			}

			return comboBox;
		}

		#region Events
        private void bSave_Click(object sender, System.EventArgs e)
		{
			_compare.Save();
		}

		/// <summary>
		/// This does the same as the Save button, so a hosting page can save the mapping without a
		/// click.
		/// </summary>
		public void Save()
		{
			_compare.Save();
		}

		private void gVParameters_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
		{
			if (e.Column == gcNewParameter)
			{
				// ListSourceRowIndex indexes the bound list rather than the visible row, so the
				// caption stays with the right row after sorting or filtering.
				e.Value = _compare.CompareParameters[e.ListSourceRowIndex].NewParameter.Caption;
			}
		}

		private void bReload_Click(object sender, EventArgs e)
		{
			// Both grids stay in update mode while Prepared is cleared and then set again. They
			// are invalidated so that, at EndUpdate, they repaint once from the current state of
			// the lists.
			gParameters.BeginUpdate();
			gClasses.BeginUpdate();
			_compare.Prepared = false;
			_compare.Prepared = true;
			gParameters.Invalidate();
			gClasses.Invalidate();
			gParameters.EndUpdate();
			gClasses.EndUpdate();
		}
		#endregion
	}
}
