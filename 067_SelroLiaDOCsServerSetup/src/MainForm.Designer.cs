using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

namespace SelroLia.DOCs.ServerSetup
{
	public sealed partial class MainForm : XtraForm, IMainForm
	{
		/// <summary>
		/// Designer-generated layout; page order in Pages.AddRange sets wizard navigation order.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.LabelControl _dsServerTypeLabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            DevExpress.XtraEditors.LabelControl _dsServerNameLabel;
            DevExpress.XtraEditors.LabelControl _asInstanceLabel;
            DevExpress.XtraEditors.LabelControl _asPortLabel;
            DevExpress.XtraEditors.LabelControl _asStartModeLabel;
            DevExpress.XtraEditors.LabelControl _fsStartModeLabel;
            DevExpress.XtraEditors.LabelControl _fsPortLabel;
            DevExpress.XtraEditors.LabelControl _fsInstanceLabel;
            DevExpress.XtraEditors.LabelControl _esStartModeLabel;
            DevExpress.XtraEditors.LabelControl _wServicesLabel;
            DevExpress.XtraEditors.LabelControl _wDatabaseLabel;
            DevExpress.XtraEditors.LabelControl _esInstanceLabel;
            DevExpress.XtraEditors.LabelControl _asAdminPasswordConfirmLabel;
            System.Windows.Forms.Label _upTreeLabel;
            DevExpress.XtraTreeList.Columns.TreeListColumn _upTreeNameCol;
            DevExpress.XtraTreeList.Columns.TreeListColumn _upTreeClassCol;
            DevExpress.XtraEditors.LabelControl _asQueryTimeoutLabel;
            DevExpress.XtraEditors.LabelControl _auInstallAccountUserLabel;
            DevExpress.XtraEditors.LabelControl _auPackageLabel;
            DevExpress.XtraEditors.LabelControl _auInstallAccountPasswordLabel;
            DevExpress.XtraEditors.LabelControl _dsUserLabel;
            DevExpress.XtraEditors.LabelControl _dsPasswordLabel;
            DevExpress.XtraEditors.LabelControl labelControl1;
            DevExpress.XtraEditors.LabelControl _cfsStartModeLabel;
            DevExpress.XtraEditors.LabelControl _cfsPortLabel;
            DevExpress.XtraEditors.LabelControl _cfsInstanceLabel;
            DevExpress.XtraEditors.LabelControl _fcsServerLabel;
            DevExpress.XtraEditors.LabelControl _fcsUserLabel;
            DevExpress.XtraEditors.LabelControl _fcsPasswordLabel;
            DevExpress.XtraEditors.LabelControl _cfsCachingStoragePathLabel;
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions1 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions2 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject5 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject6 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject7 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject8 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions3 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject9 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject10 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject11 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject12 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions4 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject13 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject14 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject15 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject16 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions5 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject17 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject18 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject19 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject20 = new DevExpress.Utils.SerializableAppearanceObject();
            this._dbDatabaseLabel = new DevExpress.XtraEditors.LabelControl();
            this._wizardControl = new DevExpress.XtraWizard.WizardControl();
            this._wpWelcome = new DevExpress.XtraWizard.WelcomeWizardPage();
            this._wFileConversionServiceCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wPreviousInstancesLabel = new DevExpress.XtraEditors.LabelControl();
            this._wPreviousInstanceDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this._wPreviousInstancesCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this._wStartServicesCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wEventServiceCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wCachingFileServerCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wFileServerCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wAppServerCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wSetupDatabaseCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wpDatabaseServer = new DevExpress.XtraWizard.WizardPage();
            this._dsTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this._dbServerHomePathEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this._dbPostgreLabel = new DevExpress.XtraEditors.LabelControl();
            this._dsPasswordEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._dsUserEdit = new DevExpress.XtraEditors.TextEdit();
            this._dsSqlLoginType = new DevExpress.XtraEditors.RadioGroup();
            this._dsServerPortLabel = new DevExpress.XtraEditors.LabelControl();
            this._dsServerPortEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this._dsServerSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._dsPlatformSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._wpFinish = new DevExpress.XtraWizard.CompletionWizardPage();
            this._fMessageLabel = new DevExpress.XtraEditors.LabelControl();
            this._wpDatabase = new DevExpress.XtraWizard.WizardPage();
            this._dbLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this._dbCompressionBackupCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this._dbCompressionBackupCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbBackupFormatCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this._dbBackupFormatLabel = new DevExpress.XtraEditors.LabelControl();
            this._dbRestoreDatabaseCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbBackupDatabaseCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this._dbDatabasePathEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._dbForceRestoreSettingsLabel = new DevExpress.XtraEditors.LabelControl();
            this._dbRefreshAccessCacheCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbRestoreSettingsCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbDropDatabaseCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbUpdateSqlCheck = new DevExpress.XtraEditors.CheckEdit();
            this._dbUpdateSqlLabel = new DevExpress.XtraEditors.LabelControl();
            this._dbPasswordEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._dbPasswordLabel = new DevExpress.XtraEditors.LabelControl();
            this._dbDatabaseSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._wpProcess = new DevExpress.XtraWizard.WizardPage();
            this._pOutput = new DevExpress.XtraEditors.ListBoxControl();
            this._pOutputMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._poMenuCopyItem = new System.Windows.Forms.ToolStripMenuItem();
            this._poMenuOpenLogsFolderItem = new System.Windows.Forms.ToolStripMenuItem();
            this._pProgress = new DevExpress.XtraEditors.ProgressBarControl();
            this._wpApplicationServer = new DevExpress.XtraWizard.WizardPage();
            this._asOldAttachmentsDateButtonEdit = new DevExpress.XtraEditors.DateEdit();
            this._asClearOldAttachmentsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this._asFullTextSearchConnectionSettingsControl = new SelroLia.DOCs.ServerSetup.UI.FullTextSearchConnectionSettingsControl();
            this._asEnableFullTextSearching = new DevExpress.XtraEditors.CheckEdit();
            this._asEnableHttpPortEdit = new DevExpress.XtraEditors.SpinEdit();
            this._asAttachmentsFolderButtonEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._asAuthorizationSettings = new ServiceAuthorizationSettingsControl();
            this._asQueryTimeoutEdit = new DevExpress.XtraEditors.SpinEdit();
            this._asDiscoveryCheck = new DevExpress.XtraEditors.CheckEdit();
            this._asLinkAdminCheck = new DevExpress.XtraEditors.CheckEdit();
            this._asAdminPasswordConfirmEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._asSaveAttachmentsOnDiskCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this._asSetAdminPasswordCheck = new DevExpress.XtraEditors.CheckEdit();
            this._asAdminPasswordEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._asPortEdit = new DevExpress.XtraEditors.SpinEdit();
            this._asStartModeSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._asDefaultPortCheck = new DevExpress.XtraEditors.CheckEdit();
            this._asEnableHttpCheck = new DevExpress.XtraEditors.CheckEdit();
            this._asInstanceEdit = new DevExpress.XtraEditors.TextEdit();
            this._wpEventServer = new DevExpress.XtraWizard.WizardPage();
            this._workingFolderBtnEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._esAuthorizationSettings = new ServiceAuthorizationSettingsControl();
            this._esUseTransactionsCheck = new DevExpress.XtraEditors.CheckEdit();
            this._esTaskThreadCountEdit = new DevExpress.XtraEditors.TextEdit();
            this._workingFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this._esTaskThreadCountLabel = new DevExpress.XtraEditors.LabelControl();
            this._esDelayEdit = new DevExpress.XtraEditors.TextEdit();
            this._esDelayLabel = new DevExpress.XtraEditors.LabelControl();
            this._esDefaultInstanceCheck = new DevExpress.XtraEditors.CheckEdit();
            this._esInstanceEdit = new DevExpress.XtraEditors.TextEdit();
            this._esStartModeSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._wpFileServerStorages = new DevExpress.XtraWizard.WizardPage();
            this._fssRemoveStorageButton = new DevExpress.XtraEditors.SimpleButton();
            this._fssStoragesGrid = new DevExpress.XtraGrid.GridControl();
            this._fssStoragesGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this._fssgvStorageName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._fssgvStorageNameEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this._fssgvStoragePath = new DevExpress.XtraGrid.Columns.GridColumn();
            this._fssgvStoragePathEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this._fssgvIsGeneral = new DevExpress.XtraGrid.Columns.GridColumn();
            this._fssgvIsGeneralCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this._fssgvEnableElasticIndex = new DevExpress.XtraGrid.Columns.GridColumn();
            this._fssgvEnableElasticIndexCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this._wpFileServer = new DevExpress.XtraWizard.WizardPage();
            this._fsFullTextSearchConnectionSettingsControl = new SelroLia.DOCs.ServerSetup.UI.FullTextSearchConnectionSettingsControl();
            this._fsAuthorizationSettings = new ServiceAuthorizationSettingsControl();
            this._fsPortEdit = new DevExpress.XtraEditors.SpinEdit();
            this._fsStartModeSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._fsDefaultPortCheck = new DevExpress.XtraEditors.CheckEdit();
            this._fsEnableFullTextSearchIndexing = new DevExpress.XtraEditors.CheckEdit();
            this._fsEnableHttpCheck = new DevExpress.XtraEditors.CheckEdit();
            this._fsInstanceEdit = new DevExpress.XtraEditors.TextEdit();
            this._wpReferences = new DevExpress.XtraWizard.WizardPage();
            this._rReferencesGrid = new DevExpress.XtraGrid.GridControl();
            this._rReferencesGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this._rgvInclude = new DevExpress.XtraGrid.Columns.GridColumn();
            this._rgvIncludeCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this._rgvName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._wpSqlJob = new DevExpress.XtraWizard.WizardPage();
            this._sjScheduleSettings = new ScheduleSettingsControl();
            this._sjReindexCheck = new DevExpress.XtraEditors.CheckEdit();
            this._sjRefreshAccessCacheCheck = new DevExpress.XtraEditors.CheckEdit();
            this._sjShrinkCheck = new DevExpress.XtraEditors.CheckEdit();
            this._sjEnableBackupCheck = new DevExpress.XtraEditors.CheckEdit();
            this._sjGatherStatisticsCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wpUndoCheckOut = new DevExpress.XtraWizard.WizardPage();
            this._upTree = new DevExpress.XtraTreeList.TreeList();
            this._upTreeClientViewCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this._upTreeIdCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this._upConfirmCheck = new System.Windows.Forms.CheckBox();
            this._wpAutoUpdate = new DevExpress.XtraWizard.WizardPage();
            this._auInstallRequestCheck = new DevExpress.XtraEditors.CheckEdit();
            this._auInstallAccountUserEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._auInstallAccountPasswordEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._auInstallAccountCheck = new DevExpress.XtraEditors.CheckEdit();
            this._auPackageEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._auAutoUpdateCheck = new DevExpress.XtraEditors.CheckEdit();
            this._wpFileReferenceStorages = new DevExpress.XtraWizard.WizardPage();
            this._frsRemoveFileReferenceStorageButton = new DevExpress.XtraEditors.SimpleButton();
            this._frsGridControl = new DevExpress.XtraGrid.GridControl();
            this._frsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this._frsFileReferenceStorageName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._frsFileServerAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this._frsFileServerStorage = new DevExpress.XtraGrid.Columns.GridColumn();
            this._frsFileServerStorageComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this._frsIsDefault = new DevExpress.XtraGrid.Columns.GridColumn();
            this._frsIsDefaultCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this._wpCachingFileServer = new DevExpress.XtraWizard.WizardPage();
            this._cfsCachingStoragePathEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._cfsAuthorizationSettings = new ServiceAuthorizationSettingsControl();
            this._cfsPortEdit = new DevExpress.XtraEditors.SpinEdit();
            this._cfsStartModeSelect = new DevExpress.XtraEditors.ComboBoxEdit();
            this._cfsDefaultPortCheck = new DevExpress.XtraEditors.CheckEdit();
            this._cfsEnableHttpCheck = new DevExpress.XtraEditors.CheckEdit();
            this._cfsInstanceEdit = new DevExpress.XtraEditors.TextEdit();
            this._wpFileConversionServer = new DevExpress.XtraWizard.WizardPage();
            this._fcsUserPasswordEdit = new DevExpress.XtraEditors.ButtonEdit();
            this._fcsUserTextEdit = new DevExpress.XtraEditors.TextEdit();
            this._fcsServerTextEdit = new DevExpress.XtraEditors.TextEdit();
            this._fcsAuthorizationSettings = new ServiceAuthorizationSettingsControl();
            this._buildNumberLabel = new DevExpress.XtraEditors.LabelControl();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            _dsServerTypeLabel = new DevExpress.XtraEditors.LabelControl();
            _dsServerNameLabel = new DevExpress.XtraEditors.LabelControl();
            _asInstanceLabel = new DevExpress.XtraEditors.LabelControl();
            _asPortLabel = new DevExpress.XtraEditors.LabelControl();
            _asStartModeLabel = new DevExpress.XtraEditors.LabelControl();
            _fsStartModeLabel = new DevExpress.XtraEditors.LabelControl();
            _fsPortLabel = new DevExpress.XtraEditors.LabelControl();
            _fsInstanceLabel = new DevExpress.XtraEditors.LabelControl();
            _esStartModeLabel = new DevExpress.XtraEditors.LabelControl();
            _wServicesLabel = new DevExpress.XtraEditors.LabelControl();
            _wDatabaseLabel = new DevExpress.XtraEditors.LabelControl();
            _esInstanceLabel = new DevExpress.XtraEditors.LabelControl();
            _asAdminPasswordConfirmLabel = new DevExpress.XtraEditors.LabelControl();
            _upTreeLabel = new System.Windows.Forms.Label();
            _upTreeNameCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            _upTreeClassCol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            _asQueryTimeoutLabel = new DevExpress.XtraEditors.LabelControl();
            _auInstallAccountUserLabel = new DevExpress.XtraEditors.LabelControl();
            _auPackageLabel = new DevExpress.XtraEditors.LabelControl();
            _auInstallAccountPasswordLabel = new DevExpress.XtraEditors.LabelControl();
            _dsUserLabel = new DevExpress.XtraEditors.LabelControl();
            _dsPasswordLabel = new DevExpress.XtraEditors.LabelControl();
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            _cfsStartModeLabel = new DevExpress.XtraEditors.LabelControl();
            _cfsPortLabel = new DevExpress.XtraEditors.LabelControl();
            _cfsInstanceLabel = new DevExpress.XtraEditors.LabelControl();
            _fcsServerLabel = new DevExpress.XtraEditors.LabelControl();
            _fcsUserLabel = new DevExpress.XtraEditors.LabelControl();
            _fcsPasswordLabel = new DevExpress.XtraEditors.LabelControl();
            _cfsCachingStoragePathLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this._wizardControl)).BeginInit();
            this._wizardControl.SuspendLayout();
            this._wpWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._wFileConversionServiceCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wPreviousInstancesCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wStartServicesCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wEventServiceCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wCachingFileServerCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wFileServerCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wAppServerCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._wSetupDatabaseCheck.Properties)).BeginInit();
            this._wpDatabaseServer.SuspendLayout();
            this._dsTableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dbServerHomePathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsUserEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsSqlLoginType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsServerPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsServerSelect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsPlatformSelect.Properties)).BeginInit();
            this._wpFinish.SuspendLayout();
            this._wpDatabase.SuspendLayout();
            this._dbLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dbCompressionBackupCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbCompressionBackupCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbBackupFormatCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRestoreDatabaseCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbBackupDatabaseCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDatabasePathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRefreshAccessCacheCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRestoreSettingsCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDropDatabaseCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbUpdateSqlCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDatabaseSelect.Properties)).BeginInit();
            this._wpProcess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pOutput)).BeginInit();
            this._pOutputMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pProgress.Properties)).BeginInit();
            this._wpApplicationServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._asOldAttachmentsDateButtonEdit.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asOldAttachmentsDateButtonEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asClearOldAttachmentsCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableFullTextSearching.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableHttpPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAttachmentsFolderButtonEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asQueryTimeoutEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asDiscoveryCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asLinkAdminCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAdminPasswordConfirmEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asSaveAttachmentsOnDiskCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asSetAdminPasswordCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAdminPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asStartModeSelect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asDefaultPortCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableHttpCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._asInstanceEdit.Properties)).BeginInit();
            this._wpEventServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._workingFolderBtnEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esUseTransactionsCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esTaskThreadCountEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esDelayEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esDefaultInstanceCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esInstanceEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._esStartModeSelect.Properties)).BeginInit();
            this._wpFileServerStorages.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._fssStoragesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssStoragesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvStorageNameEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvStoragePathEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvIsGeneralCheckEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvEnableElasticIndexCheckEdit)).BeginInit();
            this._wpFileServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._fsPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsStartModeSelect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsDefaultPortCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsEnableFullTextSearchIndexing.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsEnableHttpCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsInstanceEdit.Properties)).BeginInit();
            this._wpReferences.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._rReferencesGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._rReferencesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._rgvIncludeCheckEdit)).BeginInit();
            this._wpSqlJob.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._sjReindexCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjRefreshAccessCacheCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjShrinkCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjEnableBackupCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjGatherStatisticsCheck.Properties)).BeginInit();
            this._wpUndoCheckOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._upTree)).BeginInit();
            this._wpAutoUpdate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallRequestCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountUserEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._auPackageEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._auAutoUpdateCheck.Properties)).BeginInit();
            this._wpFileReferenceStorages.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._frsGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsFileServerStorageComboBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsIsDefaultCheckEdit)).BeginInit();
            this._wpCachingFileServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._cfsCachingStoragePathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsStartModeSelect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsDefaultPortCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsEnableHttpCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsInstanceEdit.Properties)).BeginInit();
            this._wpFileConversionServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._fcsUserPasswordEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fcsUserTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._fcsServerTextEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _dsServerTypeLabel
            // 
            resources.ApplyResources(_dsServerTypeLabel, "_dsServerTypeLabel");
            _dsServerTypeLabel.Name = "_dsServerTypeLabel";
            // 
            // _dsServerNameLabel
            // 
            resources.ApplyResources(_dsServerNameLabel, "_dsServerNameLabel");
            _dsServerNameLabel.Name = "_dsServerNameLabel";
            // 
            // _asInstanceLabel
            // 
            resources.ApplyResources(_asInstanceLabel, "_asInstanceLabel");
            _asInstanceLabel.Name = "_asInstanceLabel";
            // 
            // _asPortLabel
            // 
            resources.ApplyResources(_asPortLabel, "_asPortLabel");
            _asPortLabel.Name = "_asPortLabel";
            // 
            // _asStartModeLabel
            // 
            resources.ApplyResources(_asStartModeLabel, "_asStartModeLabel");
            _asStartModeLabel.Name = "_asStartModeLabel";
            // 
            // _fsStartModeLabel
            // 
            resources.ApplyResources(_fsStartModeLabel, "_fsStartModeLabel");
            _fsStartModeLabel.Name = "_fsStartModeLabel";
            // 
            // _fsPortLabel
            // 
            resources.ApplyResources(_fsPortLabel, "_fsPortLabel");
            _fsPortLabel.Name = "_fsPortLabel";
            // 
            // _fsInstanceLabel
            // 
            resources.ApplyResources(_fsInstanceLabel, "_fsInstanceLabel");
            _fsInstanceLabel.Name = "_fsInstanceLabel";
            // 
            // _esStartModeLabel
            // 
            resources.ApplyResources(_esStartModeLabel, "_esStartModeLabel");
            _esStartModeLabel.Name = "_esStartModeLabel";
            // 
            // _wServicesLabel
            // 
            resources.ApplyResources(_wServicesLabel, "_wServicesLabel");
            _wServicesLabel.Name = "_wServicesLabel";
            // 
            // _wDatabaseLabel
            // 
            resources.ApplyResources(_wDatabaseLabel, "_wDatabaseLabel");
            _wDatabaseLabel.Name = "_wDatabaseLabel";
            // 
            // _esInstanceLabel
            // 
            resources.ApplyResources(_esInstanceLabel, "_esInstanceLabel");
            _esInstanceLabel.Name = "_esInstanceLabel";
            // 
            // _asAdminPasswordConfirmLabel
            // 
            resources.ApplyResources(_asAdminPasswordConfirmLabel, "_asAdminPasswordConfirmLabel");
            _asAdminPasswordConfirmLabel.Name = "_asAdminPasswordConfirmLabel";
            // 
            // _upTreeLabel
            // 
            resources.ApplyResources(_upTreeLabel, "_upTreeLabel");
            _upTreeLabel.Name = "_upTreeLabel";
            // 
            // _upTreeNameCol
            // 
            resources.ApplyResources(_upTreeNameCol, "_upTreeNameCol");
            _upTreeNameCol.FieldName = "Name";
            _upTreeNameCol.Name = "_upTreeNameCol";
            _upTreeNameCol.OptionsColumn.AllowEdit = false;
            _upTreeNameCol.OptionsColumn.AllowMove = false;
            _upTreeNameCol.OptionsColumn.AllowMoveToCustomizationForm = false;
            _upTreeNameCol.OptionsColumn.AllowSort = false;
            _upTreeNameCol.OptionsColumn.ReadOnly = true;
            _upTreeNameCol.OptionsColumn.ShowInCustomizationForm = false;
            // 
            // _upTreeClassCol
            // 
            resources.ApplyResources(_upTreeClassCol, "_upTreeClassCol");
            _upTreeClassCol.FieldName = "Class";
            _upTreeClassCol.Name = "_upTreeClassCol";
            _upTreeClassCol.OptionsColumn.AllowEdit = false;
            _upTreeClassCol.OptionsColumn.AllowMove = false;
            _upTreeClassCol.OptionsColumn.AllowMoveToCustomizationForm = false;
            _upTreeClassCol.OptionsColumn.AllowSort = false;
            _upTreeClassCol.OptionsColumn.ReadOnly = true;
            _upTreeClassCol.OptionsColumn.ShowInCustomizationForm = false;
            // 
            // _asQueryTimeoutLabel
            // 
            resources.ApplyResources(_asQueryTimeoutLabel, "_asQueryTimeoutLabel");
            _asQueryTimeoutLabel.Name = "_asQueryTimeoutLabel";
            // 
            // _auInstallAccountUserLabel
            // 
            resources.ApplyResources(_auInstallAccountUserLabel, "_auInstallAccountUserLabel");
            _auInstallAccountUserLabel.Name = "_auInstallAccountUserLabel";
            // 
            // _auPackageLabel
            // 
            resources.ApplyResources(_auPackageLabel, "_auPackageLabel");
            _auPackageLabel.Name = "_auPackageLabel";
            // 
            // _auInstallAccountPasswordLabel
            // 
            resources.ApplyResources(_auInstallAccountPasswordLabel, "_auInstallAccountPasswordLabel");
            _auInstallAccountPasswordLabel.Name = "_auInstallAccountPasswordLabel";
            // 
            // _dsUserLabel
            // 
            resources.ApplyResources(_dsUserLabel, "_dsUserLabel");
            _dsUserLabel.Name = "_dsUserLabel";
            // 
            // _dsPasswordLabel
            // 
            resources.ApplyResources(_dsPasswordLabel, "_dsPasswordLabel");
            _dsPasswordLabel.Name = "_dsPasswordLabel";
            // 
            // labelControl1
            // 
            resources.ApplyResources(labelControl1, "labelControl1");
            labelControl1.Name = "labelControl1";
            // 
            // _cfsStartModeLabel
            // 
            resources.ApplyResources(_cfsStartModeLabel, "_cfsStartModeLabel");
            _cfsStartModeLabel.Name = "_cfsStartModeLabel";
            // 
            // _cfsPortLabel
            // 
            resources.ApplyResources(_cfsPortLabel, "_cfsPortLabel");
            _cfsPortLabel.Name = "_cfsPortLabel";
            // 
            // _cfsInstanceLabel
            // 
            resources.ApplyResources(_cfsInstanceLabel, "_cfsInstanceLabel");
            _cfsInstanceLabel.Name = "_cfsInstanceLabel";
            // 
            // _fcsServerLabel
            // 
            resources.ApplyResources(_fcsServerLabel, "_fcsServerLabel");
            _fcsServerLabel.Name = "_fcsServerLabel";
            // 
            // _fcsUserLabel
            // 
            resources.ApplyResources(_fcsUserLabel, "_fcsUserLabel");
            _fcsUserLabel.Name = "_fcsUserLabel";
            // 
            // _fcsPasswordLabel
            // 
            resources.ApplyResources(_fcsPasswordLabel, "_fcsPasswordLabel");
            _fcsPasswordLabel.Name = "_fcsPasswordLabel";
            // 
            // _cfsCachingStoragePathLabel
            // 
            resources.ApplyResources(_cfsCachingStoragePathLabel, "_cfsCachingStoragePathLabel");
            _cfsCachingStoragePathLabel.Name = "_cfsCachingStoragePathLabel";
            // 
            // _dbDatabaseLabel
            // 
            resources.ApplyResources(this._dbDatabaseLabel, "_dbDatabaseLabel");
            this._dbDatabaseLabel.Name = "_dbDatabaseLabel";
            // 
            // _wizardControl
            // 
            this._wizardControl.Controls.Add(this._wpWelcome);
            this._wizardControl.Controls.Add(this._wpDatabaseServer);
            this._wizardControl.Controls.Add(this._wpFinish);
            this._wizardControl.Controls.Add(this._wpDatabase);
            this._wizardControl.Controls.Add(this._wpProcess);
            this._wizardControl.Controls.Add(this._wpApplicationServer);
            this._wizardControl.Controls.Add(this._wpEventServer);
            this._wizardControl.Controls.Add(this._wpFileServerStorages);
            this._wizardControl.Controls.Add(this._wpFileServer);
            this._wizardControl.Controls.Add(this._wpReferences);
            this._wizardControl.Controls.Add(this._wpSqlJob);
            this._wizardControl.Controls.Add(this._wpUndoCheckOut);
            this._wizardControl.Controls.Add(this._wpAutoUpdate);
            this._wizardControl.Controls.Add(this._wpFileReferenceStorages);
            this._wizardControl.Controls.Add(this._wpCachingFileServer);
            this._wizardControl.Controls.Add(this._wpFileConversionServer);
            resources.ApplyResources(this._wizardControl, "_wizardControl");
            this._wizardControl.Name = "_wizardControl";
            this._wizardControl.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this._wpWelcome,
            this._wpDatabaseServer,
            this._wpDatabase,
            this._wpSqlJob,
            this._wpReferences,
            this._wpUndoCheckOut,
            this._wpApplicationServer,
            this._wpAutoUpdate,
            this._wpFileServer,
            this._wpCachingFileServer,
            this._wpFileServerStorages,
            this._wpFileReferenceStorages,
            this._wpEventServer,
            this._wpProcess,
            this._wpFileConversionServer,
            this._wpFinish});
            this._wizardControl.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            this._wizardControl.SelectedPageChanged += new DevExpress.XtraWizard.WizardPageChangedEventHandler(this._wizardControl_SelectedPageChanged);
            this._wizardControl.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this._wizardControl_SelectedPageChanging);
            this._wizardControl.CancelClick += new System.ComponentModel.CancelEventHandler(this._wizardControl_CancelClick);
            this._wizardControl.FinishClick += new System.ComponentModel.CancelEventHandler(this._wizardControl_Finish);
            // 
            // _wpWelcome
            // 
            this._wpWelcome.Controls.Add(this._wFileConversionServiceCheck);
            this._wpWelcome.Controls.Add(this._wPreviousInstancesLabel);
            this._wpWelcome.Controls.Add(this._wPreviousInstanceDescriptionLabel);
            this._wpWelcome.Controls.Add(this._wPreviousInstancesCombo);
            this._wpWelcome.Controls.Add(this._wStartServicesCheck);
            this._wpWelcome.Controls.Add(_wDatabaseLabel);
            this._wpWelcome.Controls.Add(_wServicesLabel);
            this._wpWelcome.Controls.Add(this._wEventServiceCheck);
            this._wpWelcome.Controls.Add(this._wCachingFileServerCheck);
            this._wpWelcome.Controls.Add(this._wFileServerCheck);
            this._wpWelcome.Controls.Add(this._wAppServerCheck);
            this._wpWelcome.Controls.Add(this._wSetupDatabaseCheck);
            this._wpWelcome.Name = "_wpWelcome";
            resources.ApplyResources(this._wpWelcome, "_wpWelcome");
            // 
            // _wFileConversionServiceCheck
            // 
            resources.ApplyResources(this._wFileConversionServiceCheck, "_wFileConversionServiceCheck");
            this._wFileConversionServiceCheck.Name = "_wFileConversionServiceCheck";
            this._wFileConversionServiceCheck.Properties.Caption = resources.GetString("_wFileConversionServiceCheck.Properties.Caption");
            this._wFileConversionServiceCheck.CheckedChanged += new System.EventHandler(this.OneOfServiceComponentCheckedChanged);
            // 
            // _wPreviousInstancesLabel
            // 
            this._wPreviousInstancesLabel.Appearance.Options.UseTextOptions = true;
            this._wPreviousInstancesLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            this._wPreviousInstancesLabel.AppearanceHovered.Options.UseTextOptions = true;
            this._wPreviousInstancesLabel.AppearanceHovered.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            resources.ApplyResources(this._wPreviousInstancesLabel, "_wPreviousInstancesLabel");
            this._wPreviousInstancesLabel.Name = "_wPreviousInstancesLabel";
            // 
            // _wPreviousInstanceDescriptionLabel
            // 
            this._wPreviousInstanceDescriptionLabel.Appearance.Options.UseTextOptions = true;
            this._wPreviousInstanceDescriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            this._wPreviousInstanceDescriptionLabel.AppearanceHovered.Options.UseTextOptions = true;
            this._wPreviousInstanceDescriptionLabel.AppearanceHovered.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            resources.ApplyResources(this._wPreviousInstanceDescriptionLabel, "_wPreviousInstanceDescriptionLabel");
            this._wPreviousInstanceDescriptionLabel.Name = "_wPreviousInstanceDescriptionLabel";
            // 
            // _wPreviousInstancesCombo
            // 
            resources.ApplyResources(this._wPreviousInstancesCombo, "_wPreviousInstancesCombo");
            this._wPreviousInstancesCombo.Name = "_wPreviousInstancesCombo";
            this._wPreviousInstancesCombo.Properties.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.True;
            this._wPreviousInstancesCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_wPreviousInstancesCombo.Properties.Buttons"))))});
            this._wPreviousInstancesCombo.Properties.DropDownItemHeight = 23;
            this._wPreviousInstancesCombo.Properties.NullText = resources.GetString("_wPreviousInstancesCombo.Properties.NullText");
            this._wPreviousInstancesCombo.Properties.PopupSizeable = true;
            this._wPreviousInstancesCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _wStartServicesCheck
            // 
            resources.ApplyResources(this._wStartServicesCheck, "_wStartServicesCheck");
            this._wStartServicesCheck.Name = "_wStartServicesCheck";
            this._wStartServicesCheck.Properties.Caption = resources.GetString("_wStartServicesCheck.Properties.Caption");
            // 
            // _wEventServiceCheck
            // 
            resources.ApplyResources(this._wEventServiceCheck, "_wEventServiceCheck");
            this._wEventServiceCheck.Name = "_wEventServiceCheck";
            this._wEventServiceCheck.Properties.Caption = resources.GetString("_wEventServiceCheck.Properties.Caption");
            this._wEventServiceCheck.CheckedChanged += new System.EventHandler(this.OneOfServiceComponentCheckedChanged);
            // 
            // _wCachingFileServerCheck
            // 
            resources.ApplyResources(this._wCachingFileServerCheck, "_wCachingFileServerCheck");
            this._wCachingFileServerCheck.Name = "_wCachingFileServerCheck";
            this._wCachingFileServerCheck.Properties.Caption = resources.GetString("_wCachingFileServerCheck.Properties.Caption");
            this._wCachingFileServerCheck.CheckedChanged += new System.EventHandler(this.OneOfServiceComponentCheckedChanged);
            // 
            // _wFileServerCheck
            // 
            resources.ApplyResources(this._wFileServerCheck, "_wFileServerCheck");
            this._wFileServerCheck.Name = "_wFileServerCheck";
            this._wFileServerCheck.Properties.Caption = resources.GetString("_wFileServerCheck.Properties.Caption");
            this._wFileServerCheck.CheckedChanged += new System.EventHandler(this.OneOfServiceComponentCheckedChanged);
            // 
            // _wAppServerCheck
            // 
            resources.ApplyResources(this._wAppServerCheck, "_wAppServerCheck");
            this._wAppServerCheck.Name = "_wAppServerCheck";
            this._wAppServerCheck.Properties.Caption = resources.GetString("_wAppServerCheck.Properties.Caption");
            this._wAppServerCheck.CheckedChanged += new System.EventHandler(this.OneOfServiceComponentCheckedChanged);
            // 
            // _wSetupDatabaseCheck
            // 
            resources.ApplyResources(this._wSetupDatabaseCheck, "_wSetupDatabaseCheck");
            this._wSetupDatabaseCheck.Name = "_wSetupDatabaseCheck";
            this._wSetupDatabaseCheck.Properties.Caption = resources.GetString("_wSetupDatabaseCheck.Properties.Caption");
            this._wSetupDatabaseCheck.CheckedChanged += new System.EventHandler(this._wSetupDatabaseCheck_CheckedChanged);
            // 
            // _wpDatabaseServer
            // 
            this._wpDatabaseServer.Controls.Add(this._dsTableLayout);
            this._wpDatabaseServer.Controls.Add(this._dsServerPortLabel);
            this._wpDatabaseServer.Controls.Add(this._dsServerPortEdit);
            this._wpDatabaseServer.Controls.Add(this._dsServerSelect);
            this._wpDatabaseServer.Controls.Add(_dsServerNameLabel);
            this._wpDatabaseServer.Controls.Add(_dsServerTypeLabel);
            this._wpDatabaseServer.Controls.Add(this._dsPlatformSelect);
            this._wpDatabaseServer.Name = "_wpDatabaseServer";
            resources.ApplyResources(this._wpDatabaseServer, "_wpDatabaseServer");
            // 
            // _dsTableLayout
            // 
            resources.ApplyResources(this._dsTableLayout, "_dsTableLayout");
            this._dsTableLayout.Controls.Add(this._dbServerHomePathEdit, 0, 4);
            this._dsTableLayout.Controls.Add(this._dbPostgreLabel, 0, 3);
            this._dsTableLayout.Controls.Add(this._dsPasswordEdit, 1, 2);
            this._dsTableLayout.Controls.Add(this._dsUserEdit, 1, 1);
            this._dsTableLayout.Controls.Add(_dsPasswordLabel, 0, 2);
            this._dsTableLayout.Controls.Add(_dsUserLabel, 0, 1);
            this._dsTableLayout.Controls.Add(this._dsSqlLoginType, 0, 0);
            this._dsTableLayout.Name = "_dsTableLayout";
            // 
            // _dbServerHomePathEdit
            // 
            this._dsTableLayout.SetColumnSpan(this._dbServerHomePathEdit, 2);
            resources.ApplyResources(this._dbServerHomePathEdit, "_dbServerHomePathEdit");
            this._dbServerHomePathEdit.Name = "_dbServerHomePathEdit";
            this._dbServerHomePathEdit.Properties.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.True;
            this._dbServerHomePathEdit.Properties.DropDownItemHeight = 23;
            this._dbServerHomePathEdit.Properties.PopupSizeable = true;
            this._dbServerHomePathEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this._dbServerHomePathEdit.SelectedIndexChanged += new System.EventHandler(this._dbServerHomePathEdit_SelectedIndexChanged);
            this._dbServerHomePathEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._dbServerHomePathEdit_ButtonClick);
            // 
            // _dbPostgreLabel
            // 
            this._dbPostgreLabel.Appearance.Options.UseTextOptions = true;
            this._dbPostgreLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            this._dbPostgreLabel.AppearanceHovered.Options.UseTextOptions = true;
            this._dbPostgreLabel.AppearanceHovered.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            resources.ApplyResources(this._dbPostgreLabel, "_dbPostgreLabel");
            this._dsTableLayout.SetColumnSpan(this._dbPostgreLabel, 2);
            this._dbPostgreLabel.Name = "_dbPostgreLabel";
            // 
            // _dsPasswordEdit
            // 
            resources.ApplyResources(this._dsPasswordEdit, "_dsPasswordEdit");
            this._dsPasswordEdit.Name = "_dsPasswordEdit";
            this._dsPasswordEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_dsPasswordEdit.Properties.AutoHeight")));
            editorButtonImageOptions1.Image = global::SelroLia.DOCs.ServerSetup.Properties.Resources.gettingstarted_16x16;
            this._dsPasswordEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dsPasswordEdit.Properties.Buttons"))), resources.GetString("_dsPasswordEdit.Properties.Buttons1"), ((int)(resources.GetObject("_dsPasswordEdit.Properties.Buttons2"))), ((bool)(resources.GetObject("_dsPasswordEdit.Properties.Buttons3"))), ((bool)(resources.GetObject("_dsPasswordEdit.Properties.Buttons4"))), ((bool)(resources.GetObject("_dsPasswordEdit.Properties.Buttons5"))), editorButtonImageOptions1, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, serializableAppearanceObject2, serializableAppearanceObject3, serializableAppearanceObject4, resources.GetString("_dsPasswordEdit.Properties.Buttons6"), resources.GetObject("_dsPasswordEdit.Properties.Buttons7"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("_dsPasswordEdit.Properties.Buttons8"))), ((DevExpress.Utils.ToolTipAnchor)(resources.GetObject("_dsPasswordEdit.Properties.Buttons9"))))});
            this._dsPasswordEdit.Properties.PasswordChar = '•';
            this._dsPasswordEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.PasswordEditors_ButtonClick);
            // 
            // _dsUserEdit
            // 
            resources.ApplyResources(this._dsUserEdit, "_dsUserEdit");
            this._dsUserEdit.Name = "_dsUserEdit";
            // 
            // _dsSqlLoginType
            // 
            this._dsTableLayout.SetColumnSpan(this._dsSqlLoginType, 2);
            resources.ApplyResources(this._dsSqlLoginType, "_dsSqlLoginType");
            this._dsSqlLoginType.Name = "_dsSqlLoginType";
            this._dsSqlLoginType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._dsSqlLoginType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(((object)(resources.GetObject("_dsSqlLoginType.Properties.Items"))), resources.GetString("_dsSqlLoginType.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(((object)(resources.GetObject("_dsSqlLoginType.Properties.Items2"))), resources.GetString("_dsSqlLoginType.Properties.Items3"))});
            this._dsSqlLoginType.SelectedIndexChanged += new System.EventHandler(this._dsSqlLoginType_SelectedIndexChanged);
            // 
            // _dsServerPortLabel
            // 
            resources.ApplyResources(this._dsServerPortLabel, "_dsServerPortLabel");
            this._dsServerPortLabel.Name = "_dsServerPortLabel";
            // 
            // _dsServerPortEdit
            // 
            resources.ApplyResources(this._dsServerPortEdit, "_dsServerPortEdit");
            this._dsServerPortEdit.Name = "_dsServerPortEdit";
            this._dsServerPortEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dsServerPortEdit.Properties.Buttons"))))});
            this._dsServerPortEdit.SelectedIndexChanged += new System.EventHandler(this._dsServerPortEdit_SelectedIndexChanged);
            // 
            // _dsServerSelect
            // 
            resources.ApplyResources(this._dsServerSelect, "_dsServerSelect");
            this._dsServerSelect.Name = "_dsServerSelect";
            this._dsServerSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dsServerSelect.Properties.Buttons"))))});
            this._dsServerSelect.Properties.DropDownRows = _customButtonHeight;
            this._dsServerSelect.QueryPopUp += new System.ComponentModel.CancelEventHandler(this._dsServerSelect_QueryPopUp);
            this._dsServerSelect.TextChanged += new System.EventHandler(this._dsServerSelect_TextChanged);
            // 
            // _dsPlatformSelect
            // 
            resources.ApplyResources(this._dsPlatformSelect, "_dsPlatformSelect");
            this._dsPlatformSelect.Name = "_dsPlatformSelect";
            this._dsPlatformSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dsPlatformSelect.Properties.Buttons"))))});
            this._dsPlatformSelect.Properties.Items.AddRange(new object[] {
            resources.GetString("_dsPlatformSelect.Properties.Items"),
            resources.GetString("_dsPlatformSelect.Properties.Items1"),
            resources.GetString("_dsPlatformSelect.Properties.Items2")});
            this._dsPlatformSelect.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this._dsPlatformSelect.SelectedIndexChanged += new System.EventHandler(this._dsPlatformSelect_SelectedIndexChanged);
            // 
            // _wpFinish
            // 
            this._wpFinish.AllowBack = false;
            this._wpFinish.AllowCancel = false;
            this._wpFinish.Controls.Add(this._fMessageLabel);
            this._wpFinish.Name = "_wpFinish";
            resources.ApplyResources(this._wpFinish, "_wpFinish");
            // 
            // _fMessageLabel
            // 
            resources.ApplyResources(this._fMessageLabel, "_fMessageLabel");
            this._fMessageLabel.Name = "_fMessageLabel";
            // 
            // _wpDatabase
            // 
            this._wpDatabase.Controls.Add(this._dbLayoutPanel);
            this._wpDatabase.Controls.Add(this._dbPasswordEdit);
            this._wpDatabase.Controls.Add(this._dbPasswordLabel);
            this._wpDatabase.Controls.Add(this._dbDatabaseSelect);
            this._wpDatabase.Controls.Add(this._dbDatabaseLabel);
            this._wpDatabase.Name = "_wpDatabase";
            resources.ApplyResources(this._wpDatabase, "_wpDatabase");
            // 
            // _dbLayoutPanel
            // 
            resources.ApplyResources(this._dbLayoutPanel, "_dbLayoutPanel");
            this._dbLayoutPanel.Controls.Add(this._dbCompressionBackupCombo, 0, 10);
            this._dbLayoutPanel.Controls.Add(this._dbCompressionBackupCheck, 0, 8);
            this._dbLayoutPanel.Controls.Add(this._dbBackupFormatCombo, 0, 9);
            this._dbLayoutPanel.Controls.Add(this._dbBackupFormatLabel, 0, 8);
            this._dbLayoutPanel.Controls.Add(this._dbRestoreDatabaseCheck, 0, 7);
            this._dbLayoutPanel.Controls.Add(this._dbBackupDatabaseCheck, 0, 6);
            this._dbLayoutPanel.Controls.Add(this._dbFolderLabel, 0, 4);
            this._dbLayoutPanel.Controls.Add(this._dbDatabasePathEdit, 0, 5);
            this._dbLayoutPanel.Controls.Add(this._dbForceRestoreSettingsLabel, 0, 3);
            this._dbLayoutPanel.Controls.Add(this._dbRefreshAccessCacheCheck, 0, 2);
            this._dbLayoutPanel.Controls.Add(this._dbRestoreSettingsCheck, 0, 1);
            this._dbLayoutPanel.Controls.Add(this._dbDropDatabaseCheck, 0, 0);
            this._dbLayoutPanel.Controls.Add(this._dbUpdateSqlCheck, 0, 11);
            this._dbLayoutPanel.Controls.Add(this._dbUpdateSqlLabel, 0, 12);
            this._dbLayoutPanel.Name = "_dbLayoutPanel";
            // 
            // _dbCompressionBackupCombo
            // 
            resources.ApplyResources(this._dbCompressionBackupCombo, "_dbCompressionBackupCombo");
            this._dbCompressionBackupCombo.Name = "_dbCompressionBackupCombo";
            this._dbCompressionBackupCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dbCompressionBackupCombo.Properties.Buttons"))))});
            this._dbCompressionBackupCombo.Properties.Items.AddRange(new object[] {
            resources.GetString("_dbCompressionBackupCombo.Properties.Items"),
            resources.GetString("_dbCompressionBackupCombo.Properties.Items1"),
            resources.GetString("_dbCompressionBackupCombo.Properties.Items2")});
            this._dbCompressionBackupCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _dbCompressionBackupCheck
            // 
            resources.ApplyResources(this._dbCompressionBackupCheck, "_dbCompressionBackupCheck");
            this._dbCompressionBackupCheck.Name = "_dbCompressionBackupCheck";
            this._dbCompressionBackupCheck.Properties.Caption = resources.GetString("_dbCompressionBackupCheck.Properties.Caption");
            this._dbCompressionBackupCheck.CheckedChanged += new System.EventHandler(this._dbCompressionBackupCheck_CheckedChanged);
            // 
            // _dbBackupFormatCombo
            // 
            resources.ApplyResources(this._dbBackupFormatCombo, "_dbBackupFormatCombo");
            this._dbBackupFormatCombo.Name = "_dbBackupFormatCombo";
            this._dbBackupFormatCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dbBackupFormatCombo.Properties.Buttons"))))});
            this._dbBackupFormatCombo.Properties.Items.AddRange(new object[] {
            resources.GetString("_dbBackupFormatCombo.Properties.Items"),
            resources.GetString("_dbBackupFormatCombo.Properties.Items1"),
            resources.GetString("_dbBackupFormatCombo.Properties.Items2"),
            resources.GetString("_dbBackupFormatCombo.Properties.Items3")});
            this._dbBackupFormatCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _dbBackupFormatLabel
            // 
            this._dbBackupFormatLabel.Appearance.Options.UseTextOptions = true;
            this._dbBackupFormatLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            this._dbBackupFormatLabel.AppearanceHovered.Options.UseTextOptions = true;
            this._dbBackupFormatLabel.AppearanceHovered.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            resources.ApplyResources(this._dbBackupFormatLabel, "_dbBackupFormatLabel");
            this._dbBackupFormatLabel.Name = "_dbBackupFormatLabel";
            // 
            // _dbRestoreDatabaseCheck
            // 
            resources.ApplyResources(this._dbRestoreDatabaseCheck, "_dbRestoreDatabaseCheck");
            this._dbRestoreDatabaseCheck.Name = "_dbRestoreDatabaseCheck";
            this._dbRestoreDatabaseCheck.Properties.Caption = resources.GetString("_dbRestoreDatabaseCheck.Properties.Caption");
            // 
            // _dbBackupDatabaseCheck
            // 
            resources.ApplyResources(this._dbBackupDatabaseCheck, "_dbBackupDatabaseCheck");
            this._dbBackupDatabaseCheck.Name = "_dbBackupDatabaseCheck";
            this._dbBackupDatabaseCheck.Properties.Caption = resources.GetString("_dbBackupDatabaseCheck.Properties.Caption");
            this._dbBackupDatabaseCheck.CheckedChanged += new System.EventHandler(this._dbBackupDatabaseCheck_CheckedChanged);
            // 
            // _dbFolderLabel
            // 
            this._dbFolderLabel.Appearance.Options.UseTextOptions = true;
            this._dbFolderLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            this._dbFolderLabel.AppearanceHovered.Options.UseTextOptions = true;
            this._dbFolderLabel.AppearanceHovered.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Bottom;
            resources.ApplyResources(this._dbFolderLabel, "_dbFolderLabel");
            this._dbFolderLabel.Name = "_dbFolderLabel";
            // 
            // _dbDatabasePathEdit
            // 
            resources.ApplyResources(this._dbDatabasePathEdit, "_dbDatabasePathEdit");
            this._dbDatabasePathEdit.Name = "_dbDatabasePathEdit";
            this._dbDatabasePathEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._dbDatabasePathEdit.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._dbDatabasePathEdit_ButtonPressed);
            this._dbDatabasePathEdit.EditValueChanged += new System.EventHandler(this._dbDatabasePathEdit_EditValueChanged);
            // 
            // _dbForceRestoreSettingsLabel
            // 
            resources.ApplyResources(this._dbForceRestoreSettingsLabel, "_dbForceRestoreSettingsLabel");
            this._dbForceRestoreSettingsLabel.Name = "_dbForceRestoreSettingsLabel";
            // 
            // _dbRefreshAccessCacheCheck
            // 
            resources.ApplyResources(this._dbRefreshAccessCacheCheck, "_dbRefreshAccessCacheCheck");
            this._dbRefreshAccessCacheCheck.Name = "_dbRefreshAccessCacheCheck";
            this._dbRefreshAccessCacheCheck.Properties.Caption = resources.GetString("_dbRefreshAccessCacheCheck.Properties.Caption");
            // 
            // _dbRestoreSettingsCheck
            // 
            resources.ApplyResources(this._dbRestoreSettingsCheck, "_dbRestoreSettingsCheck");
            this._dbRestoreSettingsCheck.Name = "_dbRestoreSettingsCheck";
            this._dbRestoreSettingsCheck.Properties.Caption = resources.GetString("_dbRestoreSettingsCheck.Properties.Caption");
            // 
            // _dbDropDatabaseCheck
            // 
            resources.ApplyResources(this._dbDropDatabaseCheck, "_dbDropDatabaseCheck");
            this._dbDropDatabaseCheck.Name = "_dbDropDatabaseCheck";
            this._dbDropDatabaseCheck.Properties.Caption = resources.GetString("_dbDropDatabaseCheck.Properties.Caption");
            this._dbDropDatabaseCheck.CheckedChanged += new System.EventHandler(this._dbDropDatabaseCheck_CheckedChanged);
            // 
            // _dbUpdateSqlCheck
            // 
            resources.ApplyResources(this._dbUpdateSqlCheck, "_dbUpdateSqlCheck");
            this._dbUpdateSqlCheck.Name = "_dbUpdateSqlCheck";
            this._dbUpdateSqlCheck.Properties.Caption = resources.GetString("_dbUpdateSqlCheck.Properties.Caption");
            // 
            // _dbUpdateSqlLabel
            // 
            this._dbUpdateSqlLabel.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_dbUpdateSqlLabel.Appearance.Font")));
            this._dbUpdateSqlLabel.Appearance.Options.UseFont = true;
            resources.ApplyResources(this._dbUpdateSqlLabel, "_dbUpdateSqlLabel");
            this._dbUpdateSqlLabel.Name = "_dbUpdateSqlLabel";
            // 
            // _dbPasswordEdit
            // 
            resources.ApplyResources(this._dbPasswordEdit, "_dbPasswordEdit");
            this._dbPasswordEdit.Name = "_dbPasswordEdit";
            this._dbPasswordEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_dbPasswordEdit.Properties.AutoHeight")));
            editorButtonImageOptions2.Image = global::SelroLia.DOCs.ServerSetup.Properties.Resources.gettingstarted_16x16;
            this._dbPasswordEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dbPasswordEdit.Properties.Buttons"))), resources.GetString("_dbPasswordEdit.Properties.Buttons1"), ((int)(resources.GetObject("_dbPasswordEdit.Properties.Buttons2"))), ((bool)(resources.GetObject("_dbPasswordEdit.Properties.Buttons3"))), ((bool)(resources.GetObject("_dbPasswordEdit.Properties.Buttons4"))), ((bool)(resources.GetObject("_dbPasswordEdit.Properties.Buttons5"))), editorButtonImageOptions2, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject5, serializableAppearanceObject6, serializableAppearanceObject7, serializableAppearanceObject8, resources.GetString("_dbPasswordEdit.Properties.Buttons6"), resources.GetObject("_dbPasswordEdit.Properties.Buttons7"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("_dbPasswordEdit.Properties.Buttons8"))), ((DevExpress.Utils.ToolTipAnchor)(resources.GetObject("_dbPasswordEdit.Properties.Buttons9"))))});
            this._dbPasswordEdit.Properties.PasswordChar = '•';
            this._dbPasswordEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.PasswordEditors_ButtonClick);
            this._dbPasswordEdit.EditValueChanged += new System.EventHandler(this._dbDatabaseSelect_EditValueChanged);
            // 
            // _dbPasswordLabel
            // 
            resources.ApplyResources(this._dbPasswordLabel, "_dbPasswordLabel");
            this._dbPasswordLabel.Name = "_dbPasswordLabel";
            // 
            // _dbDatabaseSelect
            // 
            resources.ApplyResources(this._dbDatabaseSelect, "_dbDatabaseSelect");
            this._dbDatabaseSelect.Name = "_dbDatabaseSelect";
            this._dbDatabaseSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_dbDatabaseSelect.Properties.Buttons"))))});
            this._dbDatabaseSelect.QueryPopUp += new System.ComponentModel.CancelEventHandler(this._dbDatabaseSelect_QueryPopUp);
            this._dbDatabaseSelect.EditValueChanged += new System.EventHandler(this._dbDatabaseSelect_EditValueChanged);
            // 
            // _wpProcess
            // 
            this._wpProcess.AllowBack = false;
            this._wpProcess.AllowNext = false;
            this._wpProcess.Controls.Add(this._pOutput);
            this._wpProcess.Controls.Add(this._pProgress);
            this._wpProcess.Name = "_wpProcess";
            resources.ApplyResources(this._wpProcess, "_wpProcess");
            // 
            // _pOutput
            // 
            resources.ApplyResources(this._pOutput, "_pOutput");
            this._pOutput.Appearance.Options.UseTextOptions = true;
            this._pOutput.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this._pOutput.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this._pOutput.ContextMenuStrip = this._pOutputMenu;
            this._pOutput.HorizontalScrollbar = true;
            this._pOutput.ItemAutoHeight = true;
            this._pOutput.Name = "_pOutput";
            this._pOutput.SelectionMode = System.Windows.Forms.SelectionMode.None;
            // 
            // _pOutputMenu
            // 
            this._pOutputMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._poMenuCopyItem,
            this._poMenuOpenLogsFolderItem});
            this._pOutputMenu.Name = "cmOutput";
            resources.ApplyResources(this._pOutputMenu, "_pOutputMenu");
            // 
            // _poMenuCopyItem
            // 
            this._poMenuCopyItem.Name = "_poMenuCopyItem";
            resources.ApplyResources(this._poMenuCopyItem, "_poMenuCopyItem");
            this._poMenuCopyItem.Click += new System.EventHandler(this._poMenuCopyItem_Click);
            // 
            // _poMenuOpenLogsFolderItem
            // 
            this._poMenuOpenLogsFolderItem.Name = "_poMenuOpenLogsFolderItem";
            resources.ApplyResources(this._poMenuOpenLogsFolderItem, "_poMenuOpenLogsFolderItem");
            this._poMenuOpenLogsFolderItem.Click += new System.EventHandler(this._poMenuOpenLogsFolderItem_Click);
            // 
            // _pProgress
            // 
            resources.ApplyResources(this._pProgress, "_pProgress");
            this._pProgress.Name = "_pProgress";
            this._pProgress.Properties.PercentView = false;
            this._pProgress.Properties.ShowTitle = true;
            this._pProgress.ShowProgressInTaskBar = true;
            this._pProgress.CustomDisplayText += new DevExpress.XtraEditors.Controls.CustomDisplayTextEventHandler(this._pProgress_CustomDisplayText);
            // 
            // _wpApplicationServer
            // 
            this._wpApplicationServer.Controls.Add(this._asOldAttachmentsDateButtonEdit);
            this._wpApplicationServer.Controls.Add(this._asClearOldAttachmentsCheckEdit);
            this._wpApplicationServer.Controls.Add(this._asFullTextSearchConnectionSettingsControl);
            this._wpApplicationServer.Controls.Add(this._asEnableFullTextSearching);
            this._wpApplicationServer.Controls.Add(this._asEnableHttpPortEdit);
            this._wpApplicationServer.Controls.Add(labelControl1);
            this._wpApplicationServer.Controls.Add(this._asAttachmentsFolderButtonEdit);
            this._wpApplicationServer.Controls.Add(this._asAuthorizationSettings);
            this._wpApplicationServer.Controls.Add(this._asQueryTimeoutEdit);
            this._wpApplicationServer.Controls.Add(_asQueryTimeoutLabel);
            this._wpApplicationServer.Controls.Add(this._asDiscoveryCheck);
            this._wpApplicationServer.Controls.Add(this._asLinkAdminCheck);
            this._wpApplicationServer.Controls.Add(_asAdminPasswordConfirmLabel);
            this._wpApplicationServer.Controls.Add(this._asAdminPasswordConfirmEdit);
            this._wpApplicationServer.Controls.Add(this._asSaveAttachmentsOnDiskCheckEdit);
            this._wpApplicationServer.Controls.Add(this._asSetAdminPasswordCheck);
            this._wpApplicationServer.Controls.Add(this._asAdminPasswordEdit);
            this._wpApplicationServer.Controls.Add(this._asPortEdit);
            this._wpApplicationServer.Controls.Add(this._asStartModeSelect);
            this._wpApplicationServer.Controls.Add(_asStartModeLabel);
            this._wpApplicationServer.Controls.Add(this._asDefaultPortCheck);
            this._wpApplicationServer.Controls.Add(_asPortLabel);
            this._wpApplicationServer.Controls.Add(this._asEnableHttpCheck);
            this._wpApplicationServer.Controls.Add(this._asInstanceEdit);
            this._wpApplicationServer.Controls.Add(_asInstanceLabel);
            this._wpApplicationServer.Name = "_wpApplicationServer";
            resources.ApplyResources(this._wpApplicationServer, "_wpApplicationServer");
            // 
            // _asOldAttachmentsDateButtonEdit
            // 
            resources.ApplyResources(this._asOldAttachmentsDateButtonEdit, "_asOldAttachmentsDateButtonEdit");
            this._asOldAttachmentsDateButtonEdit.Name = "_asOldAttachmentsDateButtonEdit";
            this._asOldAttachmentsDateButtonEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asOldAttachmentsDateButtonEdit.Properties.Buttons"))))});
            this._asOldAttachmentsDateButtonEdit.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asOldAttachmentsDateButtonEdit.Properties.CalendarTimeProperties.Buttons"))))});
            this._asOldAttachmentsDateButtonEdit.Properties.HideSelection = false;
            this._asOldAttachmentsDateButtonEdit.Properties.ShowWeekNumbers = true;
            // 
            // _asClearOldAttachmentsCheckEdit
            // 
            resources.ApplyResources(this._asClearOldAttachmentsCheckEdit, "_asClearOldAttachmentsCheckEdit");
            this._asClearOldAttachmentsCheckEdit.Name = "_asClearOldAttachmentsCheckEdit";
            this._asClearOldAttachmentsCheckEdit.Properties.Caption = resources.GetString("_asClearOldAttachmentsCheckEdit.Properties.Caption");
            // 
            // _asFullTextSearchConnectionSettingsControl
            // 
            resources.ApplyResources(this._asFullTextSearchConnectionSettingsControl, "_asFullTextSearchConnectionSettingsControl");
            this._asFullTextSearchConnectionSettingsControl.Name = "_asFullTextSearchConnectionSettingsControl";
            // 
            // _asEnableFullTextSearching
            // 
            resources.ApplyResources(this._asEnableFullTextSearching, "_asEnableFullTextSearching");
            this._asEnableFullTextSearching.Name = "_asEnableFullTextSearching";
            this._asEnableFullTextSearching.Properties.Caption = resources.GetString("_asEnableFullTextSearching.Properties.Caption");
            this._asEnableFullTextSearching.CheckedChanged += new System.EventHandler(this._asEnableElsaticsearchIndex_CheckedChanged);
            // 
            // _asEnableHttpPortEdit
            // 
            resources.ApplyResources(this._asEnableHttpPortEdit, "_asEnableHttpPortEdit");
            this._asEnableHttpPortEdit.Name = "_asEnableHttpPortEdit";
            this._asEnableHttpPortEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._asEnableHttpPortEdit.Properties.IsFloatValue = false;
            this._asEnableHttpPortEdit.Properties.Mask.EditMask = resources.GetString("_asEnableHttpPortEdit.Properties.Mask.EditMask");
            // 
            // _asAttachmentsFolderButtonEdit
            // 
            resources.ApplyResources(this._asAttachmentsFolderButtonEdit, "_asAttachmentsFolderButtonEdit");
            this._asAttachmentsFolderButtonEdit.Name = "_asAttachmentsFolderButtonEdit";
            this._asAttachmentsFolderButtonEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(),
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asAttachmentsFolderButtonEdit.Properties.Buttons"))))});
            this._asAttachmentsFolderButtonEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._asAttachmentsFolderButtonEdit_ButtonClick);
            this._asAttachmentsFolderButtonEdit.EditValueChanged += new System.EventHandler(this._asAttachmentsFolderButtonEdit_EditValueChanged);
            // 
            // _asAuthorizationSettings
            // 
            resources.ApplyResources(this._asAuthorizationSettings, "_asAuthorizationSettings");
            this._asAuthorizationSettings.Name = "_asAuthorizationSettings";
            // 
            // _asQueryTimeoutEdit
            // 
            resources.ApplyResources(this._asQueryTimeoutEdit, "_asQueryTimeoutEdit");
            this._asQueryTimeoutEdit.Name = "_asQueryTimeoutEdit";
            this._asQueryTimeoutEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._asQueryTimeoutEdit.Properties.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._asQueryTimeoutEdit.Properties.IsFloatValue = false;
            this._asQueryTimeoutEdit.Properties.Mask.EditMask = resources.GetString("_asQueryTimeoutEdit.Properties.Mask.EditMask");
            // 
            // _asDiscoveryCheck
            // 
            resources.ApplyResources(this._asDiscoveryCheck, "_asDiscoveryCheck");
            this._asDiscoveryCheck.Name = "_asDiscoveryCheck";
            this._asDiscoveryCheck.Properties.Caption = resources.GetString("_asDiscoveryCheck.Properties.Caption");
            // 
            // _asLinkAdminCheck
            // 
            resources.ApplyResources(this._asLinkAdminCheck, "_asLinkAdminCheck");
            this._asLinkAdminCheck.Name = "_asLinkAdminCheck";
            this._asLinkAdminCheck.Properties.Caption = resources.GetString("_asLinkAdminCheck.Properties.Caption");
            // 
            // _asAdminPasswordConfirmEdit
            // 
            resources.ApplyResources(this._asAdminPasswordConfirmEdit, "_asAdminPasswordConfirmEdit");
            this._asAdminPasswordConfirmEdit.Name = "_asAdminPasswordConfirmEdit";
            this._asAdminPasswordConfirmEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.AutoHeight")));
            editorButtonImageOptions3.Image = global::SelroLia.DOCs.ServerSetup.Properties.Resources.gettingstarted_16x16;
            this._asAdminPasswordConfirmEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons"))), resources.GetString("_asAdminPasswordConfirmEdit.Properties.Buttons1"), ((int)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons2"))), ((bool)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons3"))), ((bool)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons4"))), ((bool)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons5"))), editorButtonImageOptions3, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject9, serializableAppearanceObject10, serializableAppearanceObject11, serializableAppearanceObject12, resources.GetString("_asAdminPasswordConfirmEdit.Properties.Buttons6"), resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons7"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons8"))), ((DevExpress.Utils.ToolTipAnchor)(resources.GetObject("_asAdminPasswordConfirmEdit.Properties.Buttons9"))))});
            this._asAdminPasswordConfirmEdit.Properties.PasswordChar = '•';
            this._asAdminPasswordConfirmEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.PasswordEditors_ButtonClick);
            // 
            // _asSaveAttachmentsOnDiskCheckEdit
            // 
            resources.ApplyResources(this._asSaveAttachmentsOnDiskCheckEdit, "_asSaveAttachmentsOnDiskCheckEdit");
            this._asSaveAttachmentsOnDiskCheckEdit.Name = "_asSaveAttachmentsOnDiskCheckEdit";
            this._asSaveAttachmentsOnDiskCheckEdit.Properties.Caption = resources.GetString("_asSaveAttachmentsOnDiskCheckEdit.Properties.Caption");
            this._asSaveAttachmentsOnDiskCheckEdit.CheckedChanged += new System.EventHandler(this._asSaveAttachmentsOnDiskCheckEdit_CheckedChanged);
            // 
            // _asSetAdminPasswordCheck
            // 
            resources.ApplyResources(this._asSetAdminPasswordCheck, "_asSetAdminPasswordCheck");
            this._asSetAdminPasswordCheck.Name = "_asSetAdminPasswordCheck";
            this._asSetAdminPasswordCheck.Properties.Caption = resources.GetString("_asSetAdminPasswordCheck.Properties.Caption");
            this._asSetAdminPasswordCheck.CheckedChanged += new System.EventHandler(this._asSetAdminPasswordCheck_CheckedChanged);
            // 
            // _asAdminPasswordEdit
            // 
            resources.ApplyResources(this._asAdminPasswordEdit, "_asAdminPasswordEdit");
            this._asAdminPasswordEdit.Name = "_asAdminPasswordEdit";
            this._asAdminPasswordEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_asAdminPasswordEdit.Properties.AutoHeight")));
            editorButtonImageOptions4.Image = global::SelroLia.DOCs.ServerSetup.Properties.Resources.gettingstarted_16x16;
            this._asAdminPasswordEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons"))), resources.GetString("_asAdminPasswordEdit.Properties.Buttons1"), ((int)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons2"))), ((bool)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons3"))), ((bool)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons4"))), ((bool)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons5"))), editorButtonImageOptions4, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject13, serializableAppearanceObject14, serializableAppearanceObject15, serializableAppearanceObject16, resources.GetString("_asAdminPasswordEdit.Properties.Buttons6"), resources.GetObject("_asAdminPasswordEdit.Properties.Buttons7"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons8"))), ((DevExpress.Utils.ToolTipAnchor)(resources.GetObject("_asAdminPasswordEdit.Properties.Buttons9"))))});
            this._asAdminPasswordEdit.Properties.PasswordChar = '•';
            this._asAdminPasswordEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.PasswordEditors_ButtonClick);
            // 
            // _asPortEdit
            // 
            resources.ApplyResources(this._asPortEdit, "_asPortEdit");
            this._asPortEdit.Name = "_asPortEdit";
            this._asPortEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._asPortEdit.Properties.IsFloatValue = false;
            this._asPortEdit.Properties.Mask.EditMask = resources.GetString("_asPortEdit.Properties.Mask.EditMask");
            this._asPortEdit.EditValueChanged += new System.EventHandler(this._asPortEdit_EditValueChanged);
            // 
            // _asStartModeSelect
            // 
            resources.ApplyResources(this._asStartModeSelect, "_asStartModeSelect");
            this._asStartModeSelect.Name = "_asStartModeSelect";
            this._asStartModeSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_asStartModeSelect.Properties.Buttons"))))});
            this._asStartModeSelect.Properties.Items.AddRange(new object[] {
            resources.GetString("_asStartModeSelect.Properties.Items"),
            resources.GetString("_asStartModeSelect.Properties.Items1"),
            resources.GetString("_asStartModeSelect.Properties.Items2")});
            this._asStartModeSelect.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _asDefaultPortCheck
            // 
            resources.ApplyResources(this._asDefaultPortCheck, "_asDefaultPortCheck");
            this._asDefaultPortCheck.Name = "_asDefaultPortCheck";
            this._asDefaultPortCheck.Properties.Caption = resources.GetString("_asDefaultPortCheck.Properties.Caption");
            this._asDefaultPortCheck.CheckedChanged += new System.EventHandler(this._asDefaultPortCheck_CheckedChanged);
            // 
            // _asEnableHttpCheck
            // 
            resources.ApplyResources(this._asEnableHttpCheck, "_asEnableHttpCheck");
            this._asEnableHttpCheck.Name = "_asEnableHttpCheck";
            this._asEnableHttpCheck.Properties.Caption = resources.GetString("_asEnableHttpCheck.Properties.Caption");
            this._asEnableHttpCheck.CheckedChanged += new System.EventHandler(this._asDefaultInstanceCheck_CheckedChanged);
            // 
            // _asInstanceEdit
            // 
            resources.ApplyResources(this._asInstanceEdit, "_asInstanceEdit");
            this._asInstanceEdit.Name = "_asInstanceEdit";
            this._asInstanceEdit.EditValueChanged += new System.EventHandler(this._asInstanceEdit_EditValueChanged);
            // 
            // _wpEventServer
            // 
            this._wpEventServer.Controls.Add(this._workingFolderBtnEdit);
            this._wpEventServer.Controls.Add(this._esAuthorizationSettings);
            this._wpEventServer.Controls.Add(this._esUseTransactionsCheck);
            this._wpEventServer.Controls.Add(this._esTaskThreadCountEdit);
            this._wpEventServer.Controls.Add(this._workingFolderLabel);
            this._wpEventServer.Controls.Add(this._esTaskThreadCountLabel);
            this._wpEventServer.Controls.Add(this._esDelayEdit);
            this._wpEventServer.Controls.Add(this._esDelayLabel);
            this._wpEventServer.Controls.Add(this._esDefaultInstanceCheck);
            this._wpEventServer.Controls.Add(this._esInstanceEdit);
            this._wpEventServer.Controls.Add(_esInstanceLabel);
            this._wpEventServer.Controls.Add(this._esStartModeSelect);
            this._wpEventServer.Controls.Add(_esStartModeLabel);
            this._wpEventServer.Name = "_wpEventServer";
            resources.ApplyResources(this._wpEventServer, "_wpEventServer");
            // 
            // _workingFolderBtnEdit
            // 
            resources.ApplyResources(this._workingFolderBtnEdit, "_workingFolderBtnEdit");
            this._workingFolderBtnEdit.Name = "_workingFolderBtnEdit";
            this._workingFolderBtnEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._workingFolderBtnEdit.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._workingFolderBtnEdit_ButtonPressed);
            this._workingFolderBtnEdit.EditValueChanged += new System.EventHandler(this._workingFolderBtnEdit_EditValueChanged);
            // 
            // _esAuthorizationSettings
            // 
            resources.ApplyResources(this._esAuthorizationSettings, "_esAuthorizationSettings");
            this._esAuthorizationSettings.Name = "_esAuthorizationSettings";
            // 
            // _esUseTransactionsCheck
            // 
            resources.ApplyResources(this._esUseTransactionsCheck, "_esUseTransactionsCheck");
            this._esUseTransactionsCheck.Name = "_esUseTransactionsCheck";
            this._esUseTransactionsCheck.Properties.Caption = resources.GetString("_esUseTransactionsCheck.Properties.Caption");
            // 
            // _esTaskThreadCountEdit
            // 
            resources.ApplyResources(this._esTaskThreadCountEdit, "_esTaskThreadCountEdit");
            this._esTaskThreadCountEdit.Name = "_esTaskThreadCountEdit";
            // 
            // _workingFolderLabel
            // 
            resources.ApplyResources(this._workingFolderLabel, "_workingFolderLabel");
            this._workingFolderLabel.Name = "_workingFolderLabel";
            // 
            // _esTaskThreadCountLabel
            // 
            resources.ApplyResources(this._esTaskThreadCountLabel, "_esTaskThreadCountLabel");
            this._esTaskThreadCountLabel.Name = "_esTaskThreadCountLabel";
            // 
            // _esDelayEdit
            // 
            resources.ApplyResources(this._esDelayEdit, "_esDelayEdit");
            this._esDelayEdit.Name = "_esDelayEdit";
            // 
            // _esDelayLabel
            // 
            resources.ApplyResources(this._esDelayLabel, "_esDelayLabel");
            this._esDelayLabel.Name = "_esDelayLabel";
            // 
            // _esDefaultInstanceCheck
            // 
            resources.ApplyResources(this._esDefaultInstanceCheck, "_esDefaultInstanceCheck");
            this._esDefaultInstanceCheck.Name = "_esDefaultInstanceCheck";
            this._esDefaultInstanceCheck.Properties.Caption = resources.GetString("_esDefaultInstanceCheck.Properties.Caption");
            this._esDefaultInstanceCheck.CheckedChanged += new System.EventHandler(this._esDefaultInstanceCheck_CheckedChanged);
            // 
            // _esInstanceEdit
            // 
            resources.ApplyResources(this._esInstanceEdit, "_esInstanceEdit");
            this._esInstanceEdit.Name = "_esInstanceEdit";
            this._esInstanceEdit.EditValueChanged += new System.EventHandler(this._esInstanceEdit_EditValueChanged);
            // 
            // _esStartModeSelect
            // 
            resources.ApplyResources(this._esStartModeSelect, "_esStartModeSelect");
            this._esStartModeSelect.Name = "_esStartModeSelect";
            this._esStartModeSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_esStartModeSelect.Properties.Buttons"))))});
            this._esStartModeSelect.Properties.Items.AddRange(new object[] {
            resources.GetString("_esStartModeSelect.Properties.Items"),
            resources.GetString("_esStartModeSelect.Properties.Items1"),
            resources.GetString("_esStartModeSelect.Properties.Items2")});
            this._esStartModeSelect.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _wpFileServerStorages
            // 
            this._wpFileServerStorages.Controls.Add(this._fssRemoveStorageButton);
            this._wpFileServerStorages.Controls.Add(this._fssStoragesGrid);
            this._wpFileServerStorages.Name = "_wpFileServerStorages";
            resources.ApplyResources(this._wpFileServerStorages, "_wpFileServerStorages");
            // 
            // _fssRemoveStorageButton
            // 
            resources.ApplyResources(this._fssRemoveStorageButton, "_fssRemoveStorageButton");
            this._fssRemoveStorageButton.Name = "_fssRemoveStorageButton";
            this._fssRemoveStorageButton.Click += new System.EventHandler(this._fssRemoveStorageButton_Click);
            // 
            // _fssStoragesGrid
            // 
            resources.ApplyResources(this._fssStoragesGrid, "_fssStoragesGrid");
            this._fssStoragesGrid.MainView = this._fssStoragesGridView;
            this._fssStoragesGrid.Name = "_fssStoragesGrid";
            this._fssStoragesGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._fssgvStorageNameEdit,
            this._fssgvStoragePathEdit,
            this._fssgvIsGeneralCheckEdit,
            this._fssgvEnableElasticIndexCheckEdit});
            this._fssStoragesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._fssStoragesGridView});
            // 
            // _fssStoragesGridView
            // 
            this._fssStoragesGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._fssgvStorageName,
            this._fssgvStoragePath,
            this._fssgvIsGeneral,
            this._fssgvEnableElasticIndex});
            this._fssStoragesGridView.GridControl = this._fssStoragesGrid;
            this._fssStoragesGridView.Name = "_fssStoragesGridView";
            this._fssStoragesGridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            this._fssStoragesGridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            this._fssStoragesGridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this._fssStoragesGridView.OptionsView.ShowGroupPanel = false;
            this._fssStoragesGridView.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this._fssStoragesGridView_InitNewRow);
            // 
            // _fssgvStorageName
            // 
            resources.ApplyResources(this._fssgvStorageName, "_fssgvStorageName");
            this._fssgvStorageName.ColumnEdit = this._fssgvStorageNameEdit;
            this._fssgvStorageName.FieldName = "Name";
            this._fssgvStorageName.Name = "_fssgvStorageName";
            // 
            // _fssgvStorageNameEdit
            // 
            resources.ApplyResources(this._fssgvStorageNameEdit, "_fssgvStorageNameEdit");
            this._fssgvStorageNameEdit.Name = "_fssgvStorageNameEdit";
            // 
            // _fssgvStoragePath
            // 
            resources.ApplyResources(this._fssgvStoragePath, "_fssgvStoragePath");
            this._fssgvStoragePath.ColumnEdit = this._fssgvStoragePathEdit;
            this._fssgvStoragePath.FieldName = "Path";
            this._fssgvStoragePath.Name = "_fssgvStoragePath";
            // 
            // _fssgvStoragePathEdit
            // 
            resources.ApplyResources(this._fssgvStoragePathEdit, "_fssgvStoragePathEdit");
            this._fssgvStoragePathEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._fssgvStoragePathEdit.Name = "_fssgvStoragePathEdit";
            this._fssgvStoragePathEdit.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._fssgvStoragePathEdit_ButtonPressed);
            // 
            // _fssgvIsGeneral
            // 
            resources.ApplyResources(this._fssgvIsGeneral, "_fssgvIsGeneral");
            this._fssgvIsGeneral.ColumnEdit = this._fssgvIsGeneralCheckEdit;
            this._fssgvIsGeneral.FieldName = "General";
            this._fssgvIsGeneral.Name = "_fssgvIsGeneral";
            // 
            // _fssgvIsGeneralCheckEdit
            // 
            resources.ApplyResources(this._fssgvIsGeneralCheckEdit, "_fssgvIsGeneralCheckEdit");
            this._fssgvIsGeneralCheckEdit.Name = "_fssgvIsGeneralCheckEdit";
            this._fssgvIsGeneralCheckEdit.CheckedChanged += new System.EventHandler(this._fssgvIsGeneralCheckEdit_CheckedChanged);
            // 
            // _fssgvEnableElasticIndex
            // 
            resources.ApplyResources(this._fssgvEnableElasticIndex, "_fssgvEnableElasticIndex");
            this._fssgvEnableElasticIndex.ColumnEdit = this._fssgvEnableElasticIndexCheckEdit;
            this._fssgvEnableElasticIndex.FieldName = "FullTextSearchIndexingEnabled";
            this._fssgvEnableElasticIndex.Name = "_fssgvEnableElasticIndex";
            // 
            // _fssgvEnableElasticIndexCheckEdit
            // 
            resources.ApplyResources(this._fssgvEnableElasticIndexCheckEdit, "_fssgvEnableElasticIndexCheckEdit");
            this._fssgvEnableElasticIndexCheckEdit.Name = "_fssgvEnableElasticIndexCheckEdit";
            // 
            // _wpFileServer
            // 
            this._wpFileServer.Controls.Add(this._fsFullTextSearchConnectionSettingsControl);
            this._wpFileServer.Controls.Add(this._fsAuthorizationSettings);
            this._wpFileServer.Controls.Add(this._fsPortEdit);
            this._wpFileServer.Controls.Add(this._fsStartModeSelect);
            this._wpFileServer.Controls.Add(_fsStartModeLabel);
            this._wpFileServer.Controls.Add(this._fsDefaultPortCheck);
            this._wpFileServer.Controls.Add(_fsPortLabel);
            this._wpFileServer.Controls.Add(this._fsEnableFullTextSearchIndexing);
            this._wpFileServer.Controls.Add(this._fsEnableHttpCheck);
            this._wpFileServer.Controls.Add(this._fsInstanceEdit);
            this._wpFileServer.Controls.Add(_fsInstanceLabel);
            this._wpFileServer.Name = "_wpFileServer";
            resources.ApplyResources(this._wpFileServer, "_wpFileServer");
            // 
            // _fsFullTextSearchConnectionSettingsControl
            // 
            resources.ApplyResources(this._fsFullTextSearchConnectionSettingsControl, "_fsFullTextSearchConnectionSettingsControl");
            this._fsFullTextSearchConnectionSettingsControl.Name = "_fsFullTextSearchConnectionSettingsControl";
            // 
            // _fsAuthorizationSettings
            // 
            resources.ApplyResources(this._fsAuthorizationSettings, "_fsAuthorizationSettings");
            this._fsAuthorizationSettings.Name = "_fsAuthorizationSettings";
            // 
            // _fsPortEdit
            // 
            resources.ApplyResources(this._fsPortEdit, "_fsPortEdit");
            this._fsPortEdit.Name = "_fsPortEdit";
            this._fsPortEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._fsPortEdit.Properties.IsFloatValue = false;
            this._fsPortEdit.Properties.Mask.EditMask = resources.GetString("_fsPortEdit.Properties.Mask.EditMask");
            this._fsPortEdit.EditValueChanged += new System.EventHandler(this._fsPortEdit_EditValueChanged);
            // 
            // _fsStartModeSelect
            // 
            resources.ApplyResources(this._fsStartModeSelect, "_fsStartModeSelect");
            this._fsStartModeSelect.Name = "_fsStartModeSelect";
            this._fsStartModeSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_fsStartModeSelect.Properties.Buttons"))))});
            this._fsStartModeSelect.Properties.Items.AddRange(new object[] {
            resources.GetString("_fsStartModeSelect.Properties.Items"),
            resources.GetString("_fsStartModeSelect.Properties.Items1"),
            resources.GetString("_fsStartModeSelect.Properties.Items2")});
            this._fsStartModeSelect.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _fsDefaultPortCheck
            // 
            resources.ApplyResources(this._fsDefaultPortCheck, "_fsDefaultPortCheck");
            this._fsDefaultPortCheck.Name = "_fsDefaultPortCheck";
            this._fsDefaultPortCheck.Properties.Caption = resources.GetString("_fsDefaultPortCheck.Properties.Caption");
            this._fsDefaultPortCheck.CheckedChanged += new System.EventHandler(this._fsDefaultPortCheck_CheckedChanged);
            // 
            // _fsEnableFullTextSearchIndexing
            // 
            resources.ApplyResources(this._fsEnableFullTextSearchIndexing, "_fsEnableFullTextSearchIndexing");
            this._fsEnableFullTextSearchIndexing.Name = "_fsEnableFullTextSearchIndexing";
            this._fsEnableFullTextSearchIndexing.Properties.Caption = resources.GetString("_fsEnableFullTextSearchIndexing.Properties.Caption");
            this._fsEnableFullTextSearchIndexing.CheckedChanged += new System.EventHandler(this._fsEnableElsaticsearchIndex_CheckedChanged);
            // 
            // _fsEnableHttpCheck
            // 
            resources.ApplyResources(this._fsEnableHttpCheck, "_fsEnableHttpCheck");
            this._fsEnableHttpCheck.Name = "_fsEnableHttpCheck";
            this._fsEnableHttpCheck.Properties.Caption = resources.GetString("_fsEnableHttpCheck.Properties.Caption");
            this._fsEnableHttpCheck.CheckedChanged += new System.EventHandler(this._fsDefaultInstanceCheck_CheckedChanged);
            // 
            // _fsInstanceEdit
            // 
            resources.ApplyResources(this._fsInstanceEdit, "_fsInstanceEdit");
            this._fsInstanceEdit.Name = "_fsInstanceEdit";
            this._fsInstanceEdit.EditValueChanged += new System.EventHandler(this._fsInstanceEdit_EditValueChanged);
            // 
            // _wpReferences
            // 
            this._wpReferences.Controls.Add(this._rReferencesGrid);
            this._wpReferences.Name = "_wpReferences";
            resources.ApplyResources(this._wpReferences, "_wpReferences");
            // 
            // _rReferencesGrid
            // 
            resources.ApplyResources(this._rReferencesGrid, "_rReferencesGrid");
            this._rReferencesGrid.MainView = this._rReferencesGridView;
            this._rReferencesGrid.Name = "_rReferencesGrid";
            this._rReferencesGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._rgvIncludeCheckEdit});
            this._rReferencesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._rReferencesGridView});
            // 
            // _rReferencesGridView
            // 
            this._rReferencesGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._rgvInclude,
            this._rgvName});
            this._rReferencesGridView.GridControl = this._rReferencesGrid;
            this._rReferencesGridView.Name = "_rReferencesGridView";
            this._rReferencesGridView.OptionsMenu.EnableColumnMenu = false;
            this._rReferencesGridView.OptionsMenu.EnableFooterMenu = false;
            this._rReferencesGridView.OptionsMenu.EnableGroupPanelMenu = false;
            this._rReferencesGridView.OptionsMenu.ShowDateTimeGroupIntervalItems = false;
            this._rReferencesGridView.OptionsMenu.ShowGroupSortSummaryItems = false;
            this._rReferencesGridView.OptionsMenu.ShowGroupSummaryEditorItem = true;
            this._rReferencesGridView.OptionsView.ShowColumnHeaders = false;
            this._rReferencesGridView.OptionsView.ShowDetailButtons = false;
            this._rReferencesGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this._rReferencesGridView.OptionsView.ShowGroupPanel = false;
            this._rReferencesGridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.False;
            this._rReferencesGridView.OptionsView.ShowIndicator = false;
            this._rReferencesGridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            // 
            // _rgvInclude
            // 
            resources.ApplyResources(this._rgvInclude, "_rgvInclude");
            this._rgvInclude.ColumnEdit = this._rgvIncludeCheckEdit;
            this._rgvInclude.FieldName = "Included";
            this._rgvInclude.MaxWidth = 32;
            this._rgvInclude.MinWidth = 32;
            this._rgvInclude.Name = "_rgvInclude";
            // 
            // _rgvIncludeCheckEdit
            // 
            resources.ApplyResources(this._rgvIncludeCheckEdit, "_rgvIncludeCheckEdit");
            this._rgvIncludeCheckEdit.Name = "_rgvIncludeCheckEdit";
            this._rgvIncludeCheckEdit.CheckedChanged += new System.EventHandler(this._rgvIncludeCheckEdit_CheckedChanged);
            // 
            // _rgvName
            // 
            resources.ApplyResources(this._rgvName, "_rgvName");
            this._rgvName.FieldName = "Caption";
            this._rgvName.Name = "_rgvName";
            this._rgvName.OptionsColumn.AllowEdit = false;
            // 
            // _wpSqlJob
            // 
            this._wpSqlJob.Controls.Add(this._sjScheduleSettings);
            this._wpSqlJob.Controls.Add(this._sjReindexCheck);
            this._wpSqlJob.Controls.Add(this._sjRefreshAccessCacheCheck);
            this._wpSqlJob.Controls.Add(this._sjShrinkCheck);
            this._wpSqlJob.Controls.Add(this._sjEnableBackupCheck);
            this._wpSqlJob.Controls.Add(this._sjGatherStatisticsCheck);
            this._wpSqlJob.Name = "_wpSqlJob";
            resources.ApplyResources(this._wpSqlJob, "_wpSqlJob");
            // 
            // _sjScheduleSettings
            // 
            this._sjScheduleSettings.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this._sjScheduleSettings.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this._sjScheduleSettings, "_sjScheduleSettings");
            this._sjScheduleSettings.Name = "_sjScheduleSettings";
            this._sjScheduleSettings.TimeOfDay = new System.DateTime(2009, 11, 30, 0, 0, 0, 0);
            // 
            // _sjReindexCheck
            // 
            resources.ApplyResources(this._sjReindexCheck, "_sjReindexCheck");
            this._sjReindexCheck.Name = "_sjReindexCheck";
            this._sjReindexCheck.Properties.Caption = resources.GetString("_sjReindexCheck.Properties.Caption");
            this._sjReindexCheck.CheckedChanged += new System.EventHandler(this.OnUpdateScheduleStatus);
            // 
            // _sjRefreshAccessCacheCheck
            // 
            resources.ApplyResources(this._sjRefreshAccessCacheCheck, "_sjRefreshAccessCacheCheck");
            this._sjRefreshAccessCacheCheck.Name = "_sjRefreshAccessCacheCheck";
            this._sjRefreshAccessCacheCheck.Properties.Caption = resources.GetString("_sjRefreshAccessCacheCheck.Properties.Caption");
            this._sjRefreshAccessCacheCheck.CheckedChanged += new System.EventHandler(this.OnUpdateScheduleStatus);
            // 
            // _sjShrinkCheck
            // 
            resources.ApplyResources(this._sjShrinkCheck, "_sjShrinkCheck");
            this._sjShrinkCheck.Name = "_sjShrinkCheck";
            this._sjShrinkCheck.Properties.Caption = resources.GetString("_sjShrinkCheck.Properties.Caption");
            this._sjShrinkCheck.CheckedChanged += new System.EventHandler(this.OnUpdateScheduleStatus);
            // 
            // _sjEnableBackupCheck
            // 
            resources.ApplyResources(this._sjEnableBackupCheck, "_sjEnableBackupCheck");
            this._sjEnableBackupCheck.Name = "_sjEnableBackupCheck";
            this._sjEnableBackupCheck.Properties.Caption = resources.GetString("_sjEnableBackupCheck.Properties.Caption");
            this._sjEnableBackupCheck.CheckedChanged += new System.EventHandler(this.OnUpdateScheduleStatus);
            // 
            // _sjGatherStatisticsCheck
            // 
            resources.ApplyResources(this._sjGatherStatisticsCheck, "_sjGatherStatisticsCheck");
            this._sjGatherStatisticsCheck.Name = "_sjGatherStatisticsCheck";
            this._sjGatherStatisticsCheck.Properties.Caption = resources.GetString("_sjGatherStatisticsCheck.Properties.Caption");
            this._sjGatherStatisticsCheck.CheckedChanged += new System.EventHandler(this.OnUpdateScheduleStatus);
            // 
            // _wpUndoCheckOut
            // 
            this._wpUndoCheckOut.Controls.Add(this._upTree);
            this._wpUndoCheckOut.Controls.Add(this._upConfirmCheck);
            this._wpUndoCheckOut.Controls.Add(_upTreeLabel);
            this._wpUndoCheckOut.Name = "_wpUndoCheckOut";
            resources.ApplyResources(this._wpUndoCheckOut, "_wpUndoCheckOut");
            // 
            // _upTree
            // 
            this._upTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            _upTreeNameCol,
            _upTreeClassCol,
            this._upTreeClientViewCol,
            this._upTreeIdCol});
            this._upTree.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this._upTree, "_upTree");
            this._upTree.Name = "_upTree";
            this._upTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this._upTree.OptionsSelection.MultiSelect = true;
            this._upTree.OptionsView.AutoWidth = false;
            // 
            // _upTreeClientViewCol
            // 
            resources.ApplyResources(this._upTreeClientViewCol, "_upTreeClientViewCol");
            this._upTreeClientViewCol.FieldName = "User";
            this._upTreeClientViewCol.Name = "_upTreeClientViewCol";
            this._upTreeClientViewCol.OptionsColumn.AllowEdit = false;
            this._upTreeClientViewCol.OptionsColumn.AllowMove = false;
            this._upTreeClientViewCol.OptionsColumn.AllowMoveToCustomizationForm = false;
            this._upTreeClientViewCol.OptionsColumn.AllowSort = false;
            this._upTreeClientViewCol.OptionsColumn.ReadOnly = true;
            this._upTreeClientViewCol.OptionsColumn.ShowInCustomizationForm = false;
            // 
            // _upTreeIdCol
            // 
            resources.ApplyResources(this._upTreeIdCol, "_upTreeIdCol");
            this._upTreeIdCol.FieldName = "ID";
            this._upTreeIdCol.Name = "_upTreeIdCol";
            this._upTreeIdCol.OptionsColumn.AllowEdit = false;
            this._upTreeIdCol.OptionsColumn.AllowMove = false;
            this._upTreeIdCol.OptionsColumn.AllowMoveToCustomizationForm = false;
            this._upTreeIdCol.OptionsColumn.AllowSort = false;
            this._upTreeIdCol.OptionsColumn.ReadOnly = true;
            this._upTreeIdCol.OptionsColumn.ShowInCustomizationForm = false;
            // 
            // _upConfirmCheck
            // 
            resources.ApplyResources(this._upConfirmCheck, "_upConfirmCheck");
            this._upConfirmCheck.Name = "_upConfirmCheck";
            this._upConfirmCheck.UseVisualStyleBackColor = true;
            // 
            // _wpAutoUpdate
            // 
            this._wpAutoUpdate.Controls.Add(this._auInstallRequestCheck);
            this._wpAutoUpdate.Controls.Add(this._auInstallAccountUserEdit);
            this._wpAutoUpdate.Controls.Add(this._auInstallAccountPasswordEdit);
            this._wpAutoUpdate.Controls.Add(_auInstallAccountPasswordLabel);
            this._wpAutoUpdate.Controls.Add(_auInstallAccountUserLabel);
            this._wpAutoUpdate.Controls.Add(this._auInstallAccountCheck);
            this._wpAutoUpdate.Controls.Add(this._auPackageEdit);
            this._wpAutoUpdate.Controls.Add(_auPackageLabel);
            this._wpAutoUpdate.Controls.Add(this._auAutoUpdateCheck);
            this._wpAutoUpdate.Name = "_wpAutoUpdate";
            resources.ApplyResources(this._wpAutoUpdate, "_wpAutoUpdate");
            // 
            // _auInstallRequestCheck
            // 
            resources.ApplyResources(this._auInstallRequestCheck, "_auInstallRequestCheck");
            this._auInstallRequestCheck.Name = "_auInstallRequestCheck";
            this._auInstallRequestCheck.Properties.Caption = resources.GetString("_auInstallRequestCheck.Properties.Caption");
            // 
            // _auInstallAccountUserEdit
            // 
            resources.ApplyResources(this._auInstallAccountUserEdit, "_auInstallAccountUserEdit");
            this._auInstallAccountUserEdit.Name = "_auInstallAccountUserEdit";
            this._auInstallAccountUserEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // _auInstallAccountPasswordEdit
            // 
            resources.ApplyResources(this._auInstallAccountPasswordEdit, "_auInstallAccountPasswordEdit");
            this._auInstallAccountPasswordEdit.Name = "_auInstallAccountPasswordEdit";
            this._auInstallAccountPasswordEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.AutoHeight")));
            editorButtonImageOptions5.Image = global::SelroLia.DOCs.ServerSetup.Properties.Resources.gettingstarted_16x16;
            this._auInstallAccountPasswordEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons"))), resources.GetString("_auInstallAccountPasswordEdit.Properties.Buttons1"), ((int)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons2"))), ((bool)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons3"))), ((bool)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons4"))), ((bool)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons5"))), editorButtonImageOptions5, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject17, serializableAppearanceObject18, serializableAppearanceObject19, serializableAppearanceObject20, resources.GetString("_auInstallAccountPasswordEdit.Properties.Buttons6"), resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons7"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons8"))), ((DevExpress.Utils.ToolTipAnchor)(resources.GetObject("_auInstallAccountPasswordEdit.Properties.Buttons9"))))});
            this._auInstallAccountPasswordEdit.Properties.PasswordChar = '•';
            this._auInstallAccountPasswordEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.PasswordEditors_ButtonClick);
            // 
            // _auInstallAccountCheck
            // 
            resources.ApplyResources(this._auInstallAccountCheck, "_auInstallAccountCheck");
            this._auInstallAccountCheck.Name = "_auInstallAccountCheck";
            this._auInstallAccountCheck.Properties.Caption = resources.GetString("_auInstallAccountCheck.Properties.Caption");
            // 
            // _auPackageEdit
            // 
            resources.ApplyResources(this._auPackageEdit, "_auPackageEdit");
            this._auPackageEdit.Name = "_auPackageEdit";
            this._auPackageEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // _auAutoUpdateCheck
            // 
            resources.ApplyResources(this._auAutoUpdateCheck, "_auAutoUpdateCheck");
            this._auAutoUpdateCheck.Name = "_auAutoUpdateCheck";
            this._auAutoUpdateCheck.Properties.Caption = resources.GetString("_auAutoUpdateCheck.Properties.Caption");
            // 
            // _wpFileReferenceStorages
            // 
            this._wpFileReferenceStorages.Controls.Add(this._frsRemoveFileReferenceStorageButton);
            this._wpFileReferenceStorages.Controls.Add(this._frsGridControl);
            this._wpFileReferenceStorages.Name = "_wpFileReferenceStorages";
            resources.ApplyResources(this._wpFileReferenceStorages, "_wpFileReferenceStorages");
            // 
            // _frsRemoveFileReferenceStorageButton
            // 
            resources.ApplyResources(this._frsRemoveFileReferenceStorageButton, "_frsRemoveFileReferenceStorageButton");
            this._frsRemoveFileReferenceStorageButton.Name = "_frsRemoveFileReferenceStorageButton";
            this._frsRemoveFileReferenceStorageButton.Click += new System.EventHandler(this._frsRemoveFileReferenceStorageButton_Click);
            // 
            // _frsGridControl
            // 
            resources.ApplyResources(this._frsGridControl, "_frsGridControl");
            this._frsGridControl.MainView = this._frsGridView;
            this._frsGridControl.Name = "_frsGridControl";
            this._frsGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._frsIsDefaultCheckEdit,
            this._frsFileServerStorageComboBox});
            this._frsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._frsGridView});
            // 
            // _frsGridView
            // 
            this._frsGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._frsFileReferenceStorageName,
            this._frsFileServerAddress,
            this._frsFileServerStorage,
            this._frsIsDefault});
            this._frsGridView.GridControl = this._frsGridControl;
            this._frsGridView.Name = "_frsGridView";
            this._frsGridView.OptionsCustomization.AllowFilter = false;
            this._frsGridView.OptionsCustomization.AllowGroup = false;
            this._frsGridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this._frsGridView.OptionsView.ShowGroupPanel = false;
            this._frsGridView.ShownEditor += new System.EventHandler(this._frsGridView_ShownEditor);
            // 
            // _frsFileReferenceStorageName
            // 
            resources.ApplyResources(this._frsFileReferenceStorageName, "_frsFileReferenceStorageName");
            this._frsFileReferenceStorageName.FieldName = "Name";
            this._frsFileReferenceStorageName.Name = "_frsFileReferenceStorageName";
            // 
            // _frsFileServerAddress
            // 
            resources.ApplyResources(this._frsFileServerAddress, "_frsFileServerAddress");
            this._frsFileServerAddress.FieldName = "FileServerAddress";
            this._frsFileServerAddress.Name = "_frsFileServerAddress";
            // 
            // _frsFileServerStorage
            // 
            resources.ApplyResources(this._frsFileServerStorage, "_frsFileServerStorage");
            this._frsFileServerStorage.ColumnEdit = this._frsFileServerStorageComboBox;
            this._frsFileServerStorage.FieldName = "FileServerStorage";
            this._frsFileServerStorage.Name = "_frsFileServerStorage";
            // 
            // _frsFileServerStorageComboBox
            // 
            this._frsFileServerStorageComboBox.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            resources.ApplyResources(this._frsFileServerStorageComboBox, "_frsFileServerStorageComboBox");
            this._frsFileServerStorageComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_frsFileServerStorageComboBox.Buttons"))))});
            this._frsFileServerStorageComboBox.Name = "_frsFileServerStorageComboBox";
            // 
            // _frsIsDefault
            // 
            resources.ApplyResources(this._frsIsDefault, "_frsIsDefault");
            this._frsIsDefault.ColumnEdit = this._frsIsDefaultCheckEdit;
            this._frsIsDefault.FieldName = "IsDefault";
            this._frsIsDefault.Name = "_frsIsDefault";
            // 
            // _frsIsDefaultCheckEdit
            // 
            resources.ApplyResources(this._frsIsDefaultCheckEdit, "_frsIsDefaultCheckEdit");
            this._frsIsDefaultCheckEdit.Name = "_frsIsDefaultCheckEdit";
            // 
            // _wpCachingFileServer
            // 
            this._wpCachingFileServer.Controls.Add(_cfsCachingStoragePathLabel);
            this._wpCachingFileServer.Controls.Add(this._cfsCachingStoragePathEdit);
            this._wpCachingFileServer.Controls.Add(this._cfsAuthorizationSettings);
            this._wpCachingFileServer.Controls.Add(this._cfsPortEdit);
            this._wpCachingFileServer.Controls.Add(this._cfsStartModeSelect);
            this._wpCachingFileServer.Controls.Add(_cfsStartModeLabel);
            this._wpCachingFileServer.Controls.Add(this._cfsDefaultPortCheck);
            this._wpCachingFileServer.Controls.Add(_cfsPortLabel);
            this._wpCachingFileServer.Controls.Add(this._cfsEnableHttpCheck);
            this._wpCachingFileServer.Controls.Add(this._cfsInstanceEdit);
            this._wpCachingFileServer.Controls.Add(_cfsInstanceLabel);
            this._wpCachingFileServer.Name = "_wpCachingFileServer";
            resources.ApplyResources(this._wpCachingFileServer, "_wpCachingFileServer");
            // 
            // _cfsCachingStoragePathEdit
            // 
            resources.ApplyResources(this._cfsCachingStoragePathEdit, "_cfsCachingStoragePathEdit");
            this._cfsCachingStoragePathEdit.Name = "_cfsCachingStoragePathEdit";
            this._cfsCachingStoragePathEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._cfsCachingStoragePathEdit.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._cfsCachingStoragePathEdit_ButtonPressed);
            this._cfsCachingStoragePathEdit.EditValueChanged += new System.EventHandler(this._cfsCachingStoragePathEdit_EditValueChanged);
            // 
            // _cfsAuthorizationSettings
            // 
            resources.ApplyResources(this._cfsAuthorizationSettings, "_cfsAuthorizationSettings");
            this._cfsAuthorizationSettings.Name = "_cfsAuthorizationSettings";
            // 
            // _cfsPortEdit
            // 
            resources.ApplyResources(this._cfsPortEdit, "_cfsPortEdit");
            this._cfsPortEdit.Name = "_cfsPortEdit";
            this._cfsPortEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._cfsPortEdit.Properties.IsFloatValue = false;
            this._cfsPortEdit.Properties.Mask.EditMask = resources.GetString("_cfsPortEdit.Properties.Mask.EditMask");
            this._cfsPortEdit.EditValueChanged += new System.EventHandler(this._cfsPortEdit_EditValueChanged);
            // 
            // _cfsStartModeSelect
            // 
            resources.ApplyResources(this._cfsStartModeSelect, "_cfsStartModeSelect");
            this._cfsStartModeSelect.Name = "_cfsStartModeSelect";
            this._cfsStartModeSelect.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("_cfsStartModeSelect.Properties.Buttons"))))});
            this._cfsStartModeSelect.Properties.Items.AddRange(new object[] {
            resources.GetString("_cfsStartModeSelect.Properties.Items"),
            resources.GetString("_cfsStartModeSelect.Properties.Items1"),
            resources.GetString("_cfsStartModeSelect.Properties.Items2")});
            this._cfsStartModeSelect.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // _cfsDefaultPortCheck
            // 
            resources.ApplyResources(this._cfsDefaultPortCheck, "_cfsDefaultPortCheck");
            this._cfsDefaultPortCheck.Name = "_cfsDefaultPortCheck";
            this._cfsDefaultPortCheck.Properties.Caption = resources.GetString("_cfsDefaultPortCheck.Properties.Caption");
            this._cfsDefaultPortCheck.CheckedChanged += new System.EventHandler(this._cfsDefaultPortCheck_CheckedChanged);
            // 
            // _cfsEnableHttpCheck
            // 
            resources.ApplyResources(this._cfsEnableHttpCheck, "_cfsEnableHttpCheck");
            this._cfsEnableHttpCheck.Name = "_cfsEnableHttpCheck";
            this._cfsEnableHttpCheck.Properties.Caption = resources.GetString("_cfsEnableHttpCheck.Properties.Caption");
            // 
            // _cfsInstanceEdit
            // 
            resources.ApplyResources(this._cfsInstanceEdit, "_cfsInstanceEdit");
            this._cfsInstanceEdit.Name = "_cfsInstanceEdit";
            // 
            // _wpFileConversionServer
            // 
            this._wpFileConversionServer.Controls.Add(this._fcsUserPasswordEdit);
            this._wpFileConversionServer.Controls.Add(this._fcsUserTextEdit);
            this._wpFileConversionServer.Controls.Add(this._fcsServerTextEdit);
            this._wpFileConversionServer.Controls.Add(_fcsPasswordLabel);
            this._wpFileConversionServer.Controls.Add(_fcsUserLabel);
            this._wpFileConversionServer.Controls.Add(_fcsServerLabel);
            this._wpFileConversionServer.Controls.Add(this._fcsAuthorizationSettings);
            this._wpFileConversionServer.Name = "_wpFileConversionServer";
            resources.ApplyResources(this._wpFileConversionServer, "_wpFileConversionServer");
            // 
            // _fcsUserPasswordEdit
            // 
            resources.ApplyResources(this._fcsUserPasswordEdit, "_fcsUserPasswordEdit");
            this._fcsUserPasswordEdit.Name = "_fcsUserPasswordEdit";
            this._fcsUserPasswordEdit.Properties.AutoHeight = ((bool)(resources.GetObject("_fcsUserPasswordEdit.Properties.AutoHeight")));
            this._fcsUserPasswordEdit.Properties.PasswordChar = '•';
            // 
            // _fcsUserTextEdit
            // 
            resources.ApplyResources(this._fcsUserTextEdit, "_fcsUserTextEdit");
            this._fcsUserTextEdit.Name = "_fcsUserTextEdit";
            // 
            // _fcsServerTextEdit
            // 
            resources.ApplyResources(this._fcsServerTextEdit, "_fcsServerTextEdit");
            this._fcsServerTextEdit.Name = "_fcsServerTextEdit";
            // 
            // _fcsAuthorizationSettings
            // 
            resources.ApplyResources(this._fcsAuthorizationSettings, "_fcsAuthorizationSettings");
            this._fcsAuthorizationSettings.Name = "_fcsAuthorizationSettings";
            // 
            // _buildNumberLabel
            // 
            resources.ApplyResources(this._buildNumberLabel, "_buildNumberLabel");
            this._buildNumberLabel.Name = "_buildNumberLabel";
            this._buildNumberLabel.UseMnemonic = false;
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._buildNumberLabel);
            this.Controls.Add(this._wizardControl);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("MainForm.IconOptions.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyPress);
            ((System.ComponentModel.ISupportInitialize)(this._wizardControl)).EndInit();
            this._wizardControl.ResumeLayout(false);
            this._wpWelcome.ResumeLayout(false);
            this._wpWelcome.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._wFileConversionServiceCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wPreviousInstancesCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wStartServicesCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wEventServiceCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wCachingFileServerCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wFileServerCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wAppServerCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._wSetupDatabaseCheck.Properties)).EndInit();
            this._wpDatabaseServer.ResumeLayout(false);
            this._wpDatabaseServer.PerformLayout();
            this._dsTableLayout.ResumeLayout(false);
            this._dsTableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dbServerHomePathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsUserEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsSqlLoginType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsServerPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsServerSelect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dsPlatformSelect.Properties)).EndInit();
            this._wpFinish.ResumeLayout(false);
            this._wpDatabase.ResumeLayout(false);
            this._wpDatabase.PerformLayout();
            this._dbLayoutPanel.ResumeLayout(false);
            this._dbLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dbCompressionBackupCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbCompressionBackupCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbBackupFormatCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRestoreDatabaseCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbBackupDatabaseCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDatabasePathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRefreshAccessCacheCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbRestoreSettingsCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDropDatabaseCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbUpdateSqlCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._dbDatabaseSelect.Properties)).EndInit();
            this._wpProcess.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pOutput)).EndInit();
            this._pOutputMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pProgress.Properties)).EndInit();
            this._wpApplicationServer.ResumeLayout(false);
            this._wpApplicationServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._asOldAttachmentsDateButtonEdit.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asOldAttachmentsDateButtonEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asClearOldAttachmentsCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableFullTextSearching.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableHttpPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAttachmentsFolderButtonEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asQueryTimeoutEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asDiscoveryCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asLinkAdminCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAdminPasswordConfirmEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asSaveAttachmentsOnDiskCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asSetAdminPasswordCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asAdminPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asStartModeSelect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asDefaultPortCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asEnableHttpCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._asInstanceEdit.Properties)).EndInit();
            this._wpEventServer.ResumeLayout(false);
            this._wpEventServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._workingFolderBtnEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esUseTransactionsCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esTaskThreadCountEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esDelayEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esDefaultInstanceCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esInstanceEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._esStartModeSelect.Properties)).EndInit();
            this._wpFileServerStorages.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._fssStoragesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssStoragesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvStorageNameEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvStoragePathEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvIsGeneralCheckEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fssgvEnableElasticIndexCheckEdit)).EndInit();
            this._wpFileServer.ResumeLayout(false);
            this._wpFileServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._fsPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsStartModeSelect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsDefaultPortCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsEnableFullTextSearchIndexing.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsEnableHttpCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fsInstanceEdit.Properties)).EndInit();
            this._wpReferences.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._rReferencesGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._rReferencesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._rgvIncludeCheckEdit)).EndInit();
            this._wpSqlJob.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._sjReindexCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjRefreshAccessCacheCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjShrinkCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjEnableBackupCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._sjGatherStatisticsCheck.Properties)).EndInit();
            this._wpUndoCheckOut.ResumeLayout(false);
            this._wpUndoCheckOut.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._upTree)).EndInit();
            this._wpAutoUpdate.ResumeLayout(false);
            this._wpAutoUpdate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallRequestCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountUserEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._auInstallAccountCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._auPackageEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._auAutoUpdateCheck.Properties)).EndInit();
            this._wpFileReferenceStorages.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._frsGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsFileServerStorageComboBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._frsIsDefaultCheckEdit)).EndInit();
            this._wpCachingFileServer.ResumeLayout(false);
            this._wpCachingFileServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._cfsCachingStoragePathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsStartModeSelect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsDefaultPortCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsEnableHttpCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._cfsInstanceEdit.Properties)).EndInit();
            this._wpFileConversionServer.ResumeLayout(false);
            this._wpFileConversionServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._fcsUserPasswordEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fcsUserTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._fcsServerTextEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
