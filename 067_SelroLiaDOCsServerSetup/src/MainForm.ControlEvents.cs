/*
 * Event handlers for the setup wizard form that keep its controls consistent with one another.
 * Default checkboxes and their port or instance edits mirror each other, and the component and
 * database-setup choices enable or lock dependent controls. Path fields decide whether the
 * wizard's Next button is allowed. Heavier work, such as listing databases, reacting to a chosen
 * database name, switching platform and removing storages, is passed to page objects held in
 * _pages. The PostgreSQL server-home and port combos follow each other under the InEvent guard,
 * and the progress and Next setters marshal onto the UI thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Properties;

namespace SelroLia.DOCs.ServerSetup
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

	public sealed partial class MainForm : XtraForm, IMainForm
	{
		private void _asDefaultInstanceCheck_CheckedChanged( object sender, EventArgs e )
		{
      if ( _asEnableHttpCheck.Checked )
				_asInstanceEdit.Text = string.Empty;
		}

		/// <summary>
		/// Ticking the check forces the port to 21321. The port handler below then re-derives the
		/// check, so the two controls stay in agreement in both directions.
		/// </summary>
		private void _asDefaultPortCheck_CheckedChanged( object sender, EventArgs e )
		{
			if ( _asDefaultPortCheck.Checked )
				_asPortEdit.Value = 21321;
		}

		private void _asInstanceEdit_EditValueChanged( object sender, EventArgs e )
		{
      _asEnableHttpCheck.Checked = _asInstanceEdit.Text.Length == 0;
		}

		/// <summary>
		/// Typing 21321 by hand ticks the check again, and any other value clears it.
		/// </summary>
		private void _asPortEdit_EditValueChanged( object sender, EventArgs e )
		{
			_asDefaultPortCheck.Checked = _asPortEdit.Value == 21321;
		}

		private void _asSaveAttachmentsOnDiskCheckEdit_CheckedChanged( object sender, EventArgs e )
		{
			SetAsMailControlsStatus();
			SetAsNextButtonStatus();
		}

    /// <summary>
    /// Delete empties the folder, and the ellipsis opens a folder browser seeded with the current
    /// text. Either way the Next state is recomputed, because it depends on whether the folder text
    /// is empty.
    /// </summary>
    private void _asAttachmentsFolderButtonEdit_ButtonClick( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
    {
      if ( e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Delete )
        _asAttachmentsFolderButtonEdit.EditValue = null;
      else if ( e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis )
      {
        using ( var folderBrowser = new FolderBrowserDialog() )
        {
          folderBrowser.SelectedPath = _asAttachmentsFolderButtonEdit.Text;
          folderBrowser.Description = Resources.SelectFolderText;
          folderBrowser.ShowNewFolderButton = true;
          if ( folderBrowser.ShowDialog( this ) == DialogResult.OK )
            _asAttachmentsFolderButtonEdit.Text = folderBrowser.SelectedPath;
        }
      }

      SetAsNextButtonStatus();
    }

    /// <summary>
    /// The folder editor and its buttons are usable only when attachments are saved on disk, the
    /// application server is chosen and database setup is chosen. If database setup is unchecked,
    /// for example, the folder becomes read-only and even the save-on-disk check is locked.
    /// </summary>
    private void SetAsMailControlsStatus()
    {
      _asAttachmentsFolderButtonEdit.Properties.ReadOnly = !_asSaveAttachmentsOnDiskCheckEdit.Checked || !_wAppServerCheck.Checked || !_wSetupDatabaseCheck.Checked;
      foreach ( DevExpress.XtraEditors.Controls.EditorButton button in _asAttachmentsFolderButtonEdit.Properties.Buttons.Cast<DevExpress.XtraEditors.Controls.EditorButton>() )
      {
        button.Enabled = _asSaveAttachmentsOnDiskCheckEdit.Checked && _wAppServerCheck.Checked && _wSetupDatabaseCheck.Checked;
      }

      _asSaveAttachmentsOnDiskCheckEdit.Properties.ReadOnly = !_wAppServerCheck.Checked || !_wSetupDatabaseCheck.Checked;
    }

    /// <summary>
    /// Next is allowed when attachments are not saved on disk, or when a folder has been entered. A
    /// ticked check with an empty folder blocks the page.
    /// </summary>
    private void SetAsNextButtonStatus()
    {
      _wpApplicationServer.AllowNext = !_asSaveAttachmentsOnDiskCheckEdit.Checked || !string.IsNullOrEmpty( _asAttachmentsFolderButtonEdit.Text );
    }

    private void _asAttachmentsFolderButtonEdit_EditValueChanged( object sender, EventArgs e )
    {
      SetAsNextButtonStatus();
    }

		private void _fsDefaultInstanceCheck_CheckedChanged( object sender, EventArgs e )
		{
			if ( _fsEnableHttpCheck.Checked )
				_fsInstanceEdit.Text = string.Empty;
		}

		private void _fsDefaultPortCheck_CheckedChanged( object sender, EventArgs e )
		{
			if ( _fsDefaultPortCheck.Checked )
				_fsPortEdit.Value = 21322;
		}

		private void _fsInstanceEdit_EditValueChanged( object sender, EventArgs e )
		{
      _fsEnableHttpCheck.Checked = _fsInstanceEdit.Text.Length == 0;
		}

    private void _fsPortEdit_EditValueChanged( object sender, EventArgs e )
		{
			_fsDefaultPortCheck.Checked = _fsPortEdit.Value == 21322;
		}

		/// <summary>
		/// Only the first button of the storage path editor opens the folder browser, and a
		/// cancelled dialog leaves the value unchanged.
		/// </summary>
		private void _fssgvStoragePathEdit_ButtonPressed( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
		{
      var edit = ( DevExpress.XtraEditors.ButtonEdit )sender;
      if ( edit.Properties.Buttons.IndexOf( e.Button ) == 0 )
      {
        using ( var folderBrowserDialog = new FolderBrowserDialog() )
        {
          folderBrowserDialog.Description = Resources.FolderForFiles;
          folderBrowserDialog.ShowNewFolderButton = true;
          if ( edit.EditValue != null )
            folderBrowserDialog.SelectedPath = edit.EditValue.ToString();
          
          if ( folderBrowserDialog.ShowDialog() == DialogResult.OK )
            edit.EditValue = folderBrowserDialog.SelectedPath;
        }
      }
		}

		/// <summary>
		/// When a storage row is marked General, every row that is not currently selected has its
		/// General flag cleared, so the flag stays only on the selected rows. Rows are walked by
		/// visible index up to the storage count.
		/// </summary>
		private void _fssgvIsGeneralCheckEdit_CheckedChanged( object sender, EventArgs e )
		{
      if ( ( sender as DevExpress.XtraEditors.CheckEdit ).Checked )
      {
				for ( int i = 0; i < _pages.FileServerStorages.Storages.Count; i++ )
				{
					var rh = _fssStoragesGridView.GetRowHandle(i);
					if ( !_fssStoragesGridView.GetSelectedRows().Contains( rh ) )
						_fssStoragesGridView.SetRowCellValue( rh, _fssStoragesGridView.Columns[ "General" ], false );
				}
      }
    }

    /// <summary>
    /// New storage rows start with General set to false, so a fresh row never claims the flag by
    /// default.
    /// </summary>
    private void _fssStoragesGridView_InitNewRow( object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e )
    {
      var gv = sender as DevExpress.XtraGrid.Views.Grid.GridView;
      if ( gv == null )
        return;

      gv.SetRowCellValue( e.RowHandle, gv.Columns[ "General" ], false );
    }

    private void _fssRemoveStorageButton_Click( object sender, EventArgs e )
    {
      _pages.FileServerStorages.OnRemoveButtonClick();
    }

    private void _fsEnableElsaticsearchIndex_CheckedChanged( object sender, EventArgs e )
    {
      var enabled = _fsEnableFullTextSearchIndexing.Checked;
      _fssgvEnableElasticIndex.Visible = enabled;
      _fsFullTextSearchConnectionSettingsControl.Enabled = enabled;
    }

    private void _asEnableElsaticsearchIndex_CheckedChanged( object sender, EventArgs e )
    {
      var enabled = _asEnableFullTextSearching.Checked;
      _asFullTextSearchConnectionSettingsControl.Enabled = enabled;
    }

    /// <summary>
    /// Starting services is offered only if at least one of the five service components is chosen.
    /// The attachment controls are re-evaluated because they depend on the application server
    /// check.
    /// </summary>
    private void OneOfServiceComponentCheckedChanged( object sender, EventArgs e )
    {
      _wStartServicesCheck.Enabled = _wAppServerCheck.Checked || _wFileServerCheck.Checked || _wCachingFileServerCheck.Checked || _wEventServiceCheck.Checked || _wFileConversionServiceCheck.Checked;
      SetAsMailControlsStatus();
    }

    /// <summary>
    /// Database path, drop option and admin-link options follow the setup-database check. The
    /// password editors also need the set-password check.
    /// </summary>
    private void _wSetupDatabaseCheck_CheckedChanged( object sender, EventArgs e )
    {
      _dbDatabasePathEdit.Enabled = _wSetupDatabaseCheck.Checked;
      _dbDropDatabaseCheck.Enabled = _wSetupDatabaseCheck.Checked;
      _asSetAdminPasswordCheck.Enabled = _asLinkAdminCheck.Enabled = _wSetupDatabaseCheck.Checked;
      _asAdminPasswordEdit.Enabled = _asAdminPasswordConfirmEdit.Enabled = _asSetAdminPasswordCheck.Checked && _wSetupDatabaseCheck.Checked;
      // The SQL job page is shown only for the platform at index 0, and only when a database is
      // being set up.
      _wpSqlJob.Visible = ( _dsPlatformSelect.SelectedIndex == 0 ) && _wSetupDatabaseCheck.Checked;

      SetAsMailControlsStatus();
    }

    private void _esInstanceEdit_EditValueChanged( object sender, EventArgs e )
    {
      _esDefaultInstanceCheck.Checked = _esInstanceEdit.Text.Length == 0;
    }

    private void _esDefaultInstanceCheck_CheckedChanged( object sender, EventArgs e )
    {
      if ( _esDefaultInstanceCheck.Checked )
        _esInstanceEdit.Text = string.Empty;
    }

    private void _asSetAdminPasswordCheck_CheckedChanged( object sender, EventArgs e )
    {
      _asAdminPasswordEdit.Enabled = _asAdminPasswordConfirmEdit.Enabled = _asSetAdminPasswordCheck.Checked;
    }

    /// <summary>
    /// The database list is rebuilt each time the dropdown opens. If reading the names throws, the
    /// popup is cancelled so no stale list appears, and the error is logged and shown.
    /// </summary>
    private void _dbDatabaseSelect_QueryPopUp( object sender, System.ComponentModel.CancelEventArgs e )
    {
      try
      {
        UseWaitCursor = true;
        _dbDatabaseSelect.Properties.Items.Clear();
        if ( _pages.DatabaseServer.DatabaseInfo != null )
          _dbDatabaseSelect.Properties.Items.AddRange( _pages.DatabaseServer.DatabaseInfo.GetDatabaseNames() );
      }
      catch ( Exception ex )
      {
        e.Cancel = true;

        SetupLogger.NLog.Error( ex );
        XtraMessageBox.Show(
          this,
          Resources.ErrorConnectToServer + ex.Message,
          Text,
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }
      finally
      {
        // Runs in finally so the wait cursor is cleared even after a connection failure.
        UseWaitCursor = false;
      }
    }

    /// <summary>
    /// Ignored until the form has finished initialising, so loading values does not trigger
    /// validation. A non-blank name returned by the page becomes the combo's tooltip, and failures
    /// are only logged.
    /// </summary>
    private void _dbDatabaseSelect_EditValueChanged( object sender, EventArgs e )
    {
      if ( !_initialized )
        return;

      try
      {
        string existingDatabase = _pages.Database.OnDatabaseNameChanged( canClearDropFlag : true, showValidateMessage : false );
        _dbDatabaseSelect.ShowToolTips = !string.IsNullOrWhiteSpace( existingDatabase );
        _dbDatabaseSelect.ToolTip = existingDatabase;
      }
      catch ( Exception exception )
      {
        SetupLogger.NLog.Error( exception );
      }
    }

    private void _dbBackupDatabaseCheck_CheckedChanged( object sender, EventArgs e )
    {
      _pages.Database.UpdateBackupSettingsState( canChangeBackupFlag : false );
    }

    /// <summary>
    /// Called from a worker thread during setup. When off the UI thread it re-invokes itself
    /// through Invoke and then sets the maximum on the UI thread.
    /// </summary>
    private void SetMaxProgress( int max )
    {
      if ( InvokeRequired )
      {
        InvokeAction<int>( SetMaxProgress, max );
        return;
      }

      _pProgress.Properties.Maximum = max;
    }

    private void SetNextButton( bool allow )
    {
      if ( InvokeRequired )
      {
        InvokeAction<bool>( SetNextButton, allow );
        return;
      }

      _wpProcess.AllowNext = allow;
    }

    /// <summary>
    /// Validate commits the pending checkbox edit to the row object before its Included value is
    /// read. The row used is the first selected one.
    /// </summary>
    private void _rgvIncludeCheckEdit_CheckedChanged(object sender, EventArgs e)
    {
      _wpReferences.Validate();

      var row = _rReferencesGridView.GetSelectedRows()[0];
      var config = ( Configuration.Configuration ) _rReferencesGridView.GetRow( row );

      // Installed or required configurations cannot be excluded, so they are switched back on. A
      // newly included one pulls in its dependencies.
      if ( config.Installed || config.Required )
        config.Included = true;
      else if ( config.Included )
        config.IncludeDependencies();
      else
      {
        // Exclusion cascades until nothing changes. Each pass unchecks every included row that has
        // a non-included dependency. Example: C needs B and B needs A, and A is unchecked. A pass
        // removes B, a later pass or the same one removes C, and a final pass finds no change and
        // stops.
        bool excluded;
        do
        {
          excluded = false;
          for ( int i = 0; i < _rReferencesGridView.RowCount; i++)
          {
            var ch = (Configuration.Configuration)_rReferencesGridView.GetRow(i);
            if (ch.Included)
            {
              if (ch.Dependencies.Any(d => !d.Included))
              {
                ch.Included = false;
                excluded = true;
              }
            }
          }
        }
        while ( excluded );
      }

      // Redraws the grid so the cascaded Included changes become visible.
      _rReferencesGridView.RefreshData();
    }

    private void OnUpdateScheduleStatus( object sender, EventArgs e )
    {
      _pages.SqlJob.UpdateScheduleStatus();
    }

    private void InvokeAction<TPar1>( Action<TPar1> target, TPar1 param1 )
    {
      Invoke( target, param1 );
    }

    /// <summary>
    /// Any exception from the invoked action is written to the console and then rethrown to the
    /// caller.
    /// </summary>
    private void InvokeAction<TPar1, TPar2>( Action<TPar1, TPar2> target, TPar1 param1, TPar2 param2 )
    {
      try
      {
        Invoke( target, param1, param2 );
      }
      catch ( Exception ex )
      {
        Console.WriteLine( ex );
        throw;
      }
    }

    private void _dsPlatformSelect_SelectedIndexChanged(object sender, EventArgs e)
    {
      _pages.DatabaseServer.OnPlatformChanged();
    }

    public bool CustomSetup
    {
      // Each assignment is logged before it is stored in the shared setup switches.
      get => Settings.Switches.IsCustomSetup;
      set
      {
        SetupLogger.NLog.Info( "MainForm.CustomSetup = {0}", value );
        Settings.Switches.IsCustomSetup = value;
      }
    }

    public bool EditorModeOnly
    {
      get => Settings.Context.EditorModeOnly;
      set => Settings.Context.EditorModeOnly = value;
    }

    private void _frsRemoveFileReferenceStorageButton_Click( object sender, EventArgs e )
    {
      _pages.FileReferenceStorages.OnRemoveButtonClick();
    }

    private void _frsGridView_ShownEditor( object sender, EventArgs e )
    {
      _pages.FileReferenceStorages.OnGridViewShownEditor( sender );
    }

    private void PasswordEditors_ButtonClick( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
    {
      var edit = sender as DevExpress.XtraEditors.ButtonEdit;
      if ( edit == null )
        return;

      // The first button toggles masking. A '\0' PasswordChar shows plain text, and '•' hides it
      // again.
      if ( edit.Properties.Buttons.IndexOf( e.Button ) == 0 )
        edit.Properties.PasswordChar = edit.Properties.PasswordChar == '\0' ? '•' : '\0';
    }

    private void _dbServerHomePathEdit_ButtonClick( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
    {
      if ( e.Button.Kind != DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis )
        return;

      if ( folderBrowserDialog.ShowDialog() != DialogResult.OK )
        return;

      // The chosen folder is wrapped in the item type of the current platform: a PostgreSQL server
      // item with an empty version, or an Oracle home. Any other platform keeps the plain path
      // string.
      object selectedItem = folderBrowserDialog.SelectedPath;
      if ( _pages.DatabaseServer.Platform == Common.DatabaseServerType.PostgreSql )
      {
        selectedItem = new PostgreSqlServerItem( folderBrowserDialog.SelectedPath )
        {
          Version = string.Empty
        };
      }

      if ( _pages.DatabaseServer.Platform == Common.DatabaseServerType.Oracle )
      {
        selectedItem = new OracleServerHome( folderBrowserDialog.SelectedPath );
      }

      // Any equal entry is removed before inserting, so the choice appears once at the top and is
      // selected.
      _dbServerHomePathEdit.Properties.Items.Remove( selectedItem );
      _dbServerHomePathEdit.Properties.Items.Insert( 0, selectedItem );
      _dbServerHomePathEdit.SelectedIndex = 0;
    }

    /// <summary>
    /// Shared guard for the server-home and port combos. Each combo's handler returns while it is
    /// set, so the two do not keep re-triggering each other.
    /// </summary>
    public bool InEvent { get; set; }

    private void _dsServerPortEdit_SelectedIndexChanged( object sender, EventArgs e )
    {
      if ( InEvent )
        return;

      DatabaseServerPortChanged();
    }

    private void DatabaseServerPortChanged()
    {
      // The sync runs inside a FixValue scope on InEvent, which stops the server-home handler from
      // syncing back.
      using ( new FixValue<bool>( this, nameof( InEvent ), true, true ) )
      {
        // Ports of zero or below are ignored. Otherwise the first PostgreSQL server listed with
        // that service port becomes the selected home.
        int selectedPort = ValuesHelper.Convert<int>( _dsServerPortEdit.Text );
        if ( selectedPort <= 0 )
          return;

        var selectedServer = _dbServerHomePathEdit.Properties.Items.OfType<PostgreSqlServerItem>().FirstOrDefault( server => server.ServicePort == selectedPort );
        if ( selectedServer != null )
          _dbServerHomePathEdit.SelectedItem = selectedServer;
      }
    }

    private void _dbServerHomePathEdit_SelectedIndexChanged( object sender, EventArgs e )
    {
      if ( InEvent )
        return;

      using ( new FixValue<bool>( this, nameof( InEvent ), true, true ) )
      {
        // Non-PostgreSQL entries, and servers with no known port (0), leave the port combo
        // untouched.
        var server = _dbServerHomePathEdit.SelectedItem as PostgreSqlServerItem;
        if ( server == null || server.ServicePort == 0 )
          return;

        // The server's port is moved to the top of the port list and selected, without leaving a
        // duplicate entry.
        _dsServerPortEdit.Properties.Items.Remove( server.ServicePort );
        _dsServerPortEdit.Properties.Items.Insert( 0, server.ServicePort );
        _dsServerPortEdit.SelectedItem = server.ServicePort;
      }
    }

    private void _dsServerSelect_TextChanged( object sender, EventArgs e )
    {
    }

    private void _cfsDefaultPortCheck_CheckedChanged( object sender, EventArgs e )
    {
      if ( _cfsDefaultPortCheck.Checked )
        _cfsPortEdit.Value = 21323;
    }

    private void _cfsPortEdit_EditValueChanged( object sender, EventArgs e )
    {
      _cfsDefaultPortCheck.Checked = _cfsPortEdit.Value == 21323;
    }

    /// <summary>
    /// Shows the percentage with one decimal and hides the text once it reaches 100. Example:
    /// position 37 of 200 shows 18.5%. If the maximum is 0 while the position is positive, the
    /// division yields infinity, which is not below 100, so the text is blank.
    /// </summary>
    private void _pProgress_CustomDisplayText( object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e )
    {
      int pos = _pProgress.Position;
      int max = _pProgress.Properties.Maximum;

      if ( pos > 0 || max > 0 )
      {
        double percentDouble = pos * 100.0 / max;
        e.DisplayText = percentDouble < 100 ? string.Format( "{0:0.0}%", percentDouble ) : "";
      }
      else
        e.DisplayText = string.Empty;
    }

    /// <summary>
    /// Ctrl+C or Ctrl+Insert copies the output log only after the run has failed or finished.
    /// Otherwise the key is left unhandled and passes on normally.
    /// </summary>
    private void MainForm_KeyPress( object sender, KeyEventArgs e )
    {
      e.Handled = false;
      if ( e.KeyData == ( Keys.Control | Keys.C ) || e.KeyData == ( Keys.Control | Keys.Insert ) )
      {
        if ( _exceptionOccurred || _finished )
        {
          e.Handled = true;
          CopyLogToClipboard();
        }
      }
    }

    private void CopyLogToClipboard()
    {
      // The capacity is a rough estimate of 100 characters per output line, and each output item
      // is written on its own line.
      var buffer = new StringBuilder( _pOutput.Items.Count * 100 );
      foreach ( var item in _pOutput.Items )
      {
        buffer.AppendLine( item.ToString() );
      }

      Clipboard.SetText( buffer.ToString() );
    }

    /// <summary>
    /// Returns false for null, empty or whitespace messages. A real message is logged, optionally
    /// shown in a box, and reported as true, so callers can use the result as "an error occurred".
    /// </summary>
    internal bool CheckErrorMessageNotEmpty( string errorMessage, bool showErrorMessage )
    {
      if ( string.IsNullOrWhiteSpace( errorMessage ) )
        return false;

      SetupLogger.NLog.Error( "CheckErrorMessageNotEmpty: {erroroMessage}", errorMessage );

      if ( showErrorMessage )
      {
        XtraMessageBox.Show(
          this,
          errorMessage,
          Text,
          MessageBoxButtons.OK,
          MessageBoxIcon.Error );
      }

      return true;
    }

    /// <summary>
    /// The caching file server page allows Next only once a storage path has been typed or picked.
    /// </summary>
    private void _cfsCachingStoragePathEdit_EditValueChanged( object sender, EventArgs e )
    {
      _wpCachingFileServer.AllowNext = _cfsCachingStoragePathEdit.Text.Length > 0;
    }

    /// <summary>
    /// Any button on the editor opens the folder browser, seeded with the current path. The using
    /// block disposes the dialog after it closes.
    /// </summary>
    private void _cfsCachingStoragePathEdit_ButtonPressed( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
    {
      FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
      folderBrowserDialog.ShowNewFolderButton = true;
      folderBrowserDialog.SelectedPath = _cfsCachingStoragePathEdit.Text;

      using ( var _ = folderBrowserDialog )
      {
        if ( folderBrowserDialog.ShowDialog() == DialogResult.OK )
          _cfsCachingStoragePathEdit.Text = folderBrowserDialog.SelectedPath;
      }
    }

    private void _dbCompressionBackupCheck_CheckedChanged( object sender, EventArgs e )
    {
      _pages.Database.UpdateBackupSettingsState( canChangeBackupFlag : false );
    }

    /// <summary>
    /// On explicit disposal, the designer components, the log-folder button and the cancel event
    /// are released before the base form's cleanup.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && components != null )
      {
        components.Dispose();
        _wizardButtonOpenLogFolder?.Dispose();
        _cancelEvent?.Dispose();
      }

      base.Dispose( disposing );
    }
  }
}
