/*
 * Shows the legacy archives in a grid where each row's destination reference and import flag can
 * be edited, then hands the edited list back to LegacySelectArchives to save. Initialize must run
 * before Save or a reload, either through the constructor taking LegacySelectArchives or by a
 * direct call after the parameterless one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SelroLia.DOCs.Converter.Legacy;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace SelroLia.DOCs.Converter
{
    public partial class cSelectArchiveDestination : DevExpress.XtraEditors.XtraUserControl
    {
        public LegacySelectArchives SelectArchives;

        public cSelectArchiveDestination(LegacySelectArchives selectArchives) : this()
        {
            Initialize(selectArchives);
        }

        public cSelectArchiveDestination()
        {
            InitializeComponent();
        }

        /// <summary>
        /// EnableAll runs before binding, and the editors are built afterwards because the combo
        /// box reads ReferencesList from SelectArchives.
        /// </summary>
        public void Initialize(LegacySelectArchives selectArchives)
        {
            SelectArchives = selectArchives;
            SelectArchives.EnableAll();
            gArchives.DataSource = SelectArchives.AllArchives;
            gcImport.ColumnEdit = CreateImportCheckBox();
            gcReference.ColumnEdit = CreateReferenceComboBox();
        }

        private RepositoryItem CreateReferenceComboBox()
        {
            RepositoryItemComboBox ri = new RepositoryItemComboBox();
            ri.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            foreach (LegacySelectArchives.ParameterGroupCaption item in SelectArchives.ReferencesList)
            {
                ri.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem(item));
            }
            return ri;
        }

        private RepositoryItem CreateImportCheckBox()
        {
            return new RepositoryItemCheckEdit() { CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Standard };
        }

        /// <summary>
        /// Assumes the grid's data source is still a List&lt;LegacyArchive&gt;; any other type
        /// makes the cast throw.
        /// </summary>
        public void Save()
        {
            SelectArchives.Archives = (List<LegacyArchive>)gArchives.DataSource;
            SelectArchives.Save();
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        private void bReload_Click(object sender, EventArgs e)
        {
            gArchives.BeginUpdate();
            // Resetting Loaded makes Load read again; the combo box items built in Initialize are
            // not rebuilt.
            SelectArchives.Loaded = false;
            SelectArchives.Load();
            gArchives.DataSource = SelectArchives.AllArchives;
            gArchives.EndUpdate();
            gArchives.RefreshDataSource();
        }
    }
}
