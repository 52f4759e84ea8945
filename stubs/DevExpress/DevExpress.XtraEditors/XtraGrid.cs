// Stand-in for DevExpress.XtraGrid: a grid control on a DataGridView. The main view's columns
// become the DataGridView's columns (bound by FieldName, in VisibleIndex order); a column's
// repository item sets its cells: a check box, or a cell edited in place by the editor of the
// item (TextEdit, ButtonEdit, ComboBoxEdit), which shares the item's settings and events. A row
// handle is the row's index in the data source (the grid does not sort).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	public class RepositoryItemCollection : CollectionBase
	{
		public RepositoryItem this[int index] => (RepositoryItem)List[index];

		public int Add(RepositoryItem item) => List.Add(item);

		public void AddRange(RepositoryItem[] items)
		{
			foreach (var item in items)
				List.Add(item);
		}
	}

	public class ViewRepositoryCollection : CollectionBase
	{
		public BaseView this[int index] => (BaseView)List[index];

		public int Add(BaseView view) => List.Add(view);

		public void AddRange(BaseView[] views)
		{
			foreach (var view in views)
				List.Add(view);
		}
	}

	public class GridControl : UserControl, ISupportInitialize
	{
		private BaseView _mainView;
		private object _dataSource;
		private int _initCount;

		public GridControl()
		{
			Grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AutoGenerateColumns = false,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				AllowUserToResizeRows = false,
				RowHeadersWidth = 24,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				BackgroundColor = System.Drawing.SystemColors.Window,
				EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
			};
			Grid.DataError += (sender, e) => e.ThrowException = false;
			Controls.Add(Grid);
		}

		/// <summary>
		/// The DataGridView that shows the grid.
		/// </summary>
		public DataGridView Grid { get; }

		internal BindingSource Binding { get; } = new BindingSource();

		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

		public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();

		public BaseView MainView
		{
			get => _mainView;
			set
			{
				_mainView = value;
				if (value != null)
					value.GridControl = this;
				Rebuild();
			}
		}

		public BaseView DefaultView => _mainView;

		public object DataSource
		{
			get => _dataSource;
			set
			{
				_dataSource = value;
				Rebuild();
			}
		}

		/// <summary>
		/// DataMember is stored but never used when binding in this stub. DevExpress uses it to
		/// pick the list inside the data source, such as a table of a DataSet.
		/// </summary>
		public string DataMember { get; set; }

		/// <summary>
		/// This stub shows no navigator whatever this is set to. DevExpress shows its embedded
		/// navigator under the grid when it is true.
		/// </summary>
		public bool UseEmbeddedNavigator { get; set; }

		public void RefreshDataSource() => (_mainView as ColumnView)?.RefreshData();

		/// <summary>
		/// The grid shows its rows as the data source holds them when it comes into view (a list
		/// that tells nothing of its changes is read again).
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && !Initializing)
				RefreshDataSource();
		}

		public void BeginUpdate() => BeginInit();

		public void EndUpdate() => EndInit();

		public void BeginInit() => _initCount++;

		public void EndInit()
		{
			if (--_initCount <= 0)
			{
				_initCount = 0;
				Rebuild();
			}
		}

		internal bool Initializing => _initCount > 0;

		private Button _newRowButton;

		internal void ShowNewRowButton(bool show, Action addNewRow)
		{
			if (_newRowButton == null)
			{
				_newRowButton = new Button { Text = "+", Dock = DockStyle.Bottom, Height = 22, Name = "NewItemRow" };
				_newRowButton.Click += (sender, e) => _addNewRow?.Invoke();
				Controls.Add(_newRowButton);
			}
			_addNewRow = addNewRow;
			_newRowButton.Visible = show;
		}

		private Action _addNewRow;

		internal void Rebuild()
		{
			if (Initializing)
				return;
			(_mainView as ColumnView)?.Bind(_dataSource);
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public enum FixedStyle { None, Left, Right }

	public class OptionsColumn
	{
		internal event EventHandler Changed;
		private bool _allowEdit = true;
		private bool _readOnly;

		public bool AllowEdit
		{
			get => _allowEdit;
			set { _allowEdit = value; Changed?.Invoke(this, EventArgs.Empty); }
		}

		public bool ReadOnly
		{
			get => _readOnly;
			set { _readOnly = value; Changed?.Invoke(this, EventArgs.Empty); }
		}

		/// <summary>
		/// AllowSort is stored, but the stub never sorts: ColumnView.Bind makes every column
		/// NotSortable. In DevExpress, clicking a column header sorts by it by default.
		/// </summary>
		public bool AllowSort { get; set; } = true;

		public bool AllowMove { get; set; } = true;

		public bool AllowSize { get; set; } = true;

		public bool AllowFocus { get; set; } = true;

		public bool FixedWidth { get; set; }

		public bool ShowInCustomizationForm { get; set; } = true;

		public bool AllowMoveToCustomizationForm { get; set; } = true;

		public DevExpress.Utils.DefaultBoolean AllowGroup { get; set; } = DevExpress.Utils.DefaultBoolean.Default;

		public bool ShowCaption { get; set; } = true;
	}

	public class GridColumn : Component
	{
		private bool _visible;
		private int _visibleIndex = -1;
		private string _caption;
		private RepositoryItem _columnEdit;

		internal event EventHandler Changed;

		public GridColumn()
		{
			OptionsColumn.Changed += (sender, e) => OnChanged();
		}

		public string Name { get; set; }

		public string FieldName { get; set; } = string.Empty;

		public string Caption
		{
			get => _caption;
			set { _caption = value; OnChanged(); }
		}

		public bool Visible
		{
			get => _visible;
			set
			{
				if (_visible == value)
					return;
				_visible = value;
				if (value && _visibleIndex < 0)
					_visibleIndex = int.MaxValue;
				OnChanged();
			}
		}

		public int VisibleIndex
		{
			get => _visible ? _visibleIndex : -1;
			set
			{
				_visibleIndex = value;
				_visible = value >= 0;
				OnChanged();
			}
		}

		/// <summary>
		/// Width and MaxWidth are never passed to the DataGridView column in this stub. DevExpress
		/// lays the column out by them.
		/// </summary>
		public int Width { get; set; } = 75;

		public int MinWidth { get; set; } = 20;

		public int MaxWidth { get; set; }

		public RepositoryItem ColumnEdit
		{
			get => _columnEdit;
			set { _columnEdit = value; OnChanged(); }
		}

		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

		public UnboundColumnType UnboundType { get; set; }

		/// <summary>
		/// Fixed is stored but ignored in this stub. DevExpress keeps a fixed column at the left or
		/// right edge while the other columns scroll.
		/// </summary>
		public FixedStyle Fixed { get; set; }

		/// <summary>
		/// This stub never applies DisplayFormat; only the column's repository item changes a
		/// cell's text. DevExpress formats the cell's value by it.
		/// </summary>
		public FormatInfo DisplayFormat { get; } = new FormatInfo();

		public AppearanceObject AppearanceCell { get; } = new AppearanceObject();

		public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();

		public ColumnView View { get; internal set; }

		public int AbsoluteIndex => View?.Columns.IndexOf(this) ?? -1;

		private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
	}

	public class GridColumnCollection : CollectionBase
	{
		private readonly ColumnView _view;

		internal GridColumnCollection(ColumnView view) => _view = view;

		public GridColumn this[int index] => (GridColumn)List[index];

		/// <summary>
		/// The column bound to the field, or null.
		/// </summary>
		public GridColumn this[string fieldName] => List.Cast<GridColumn>().FirstOrDefault(c => c.FieldName == fieldName) ?? ColumnByName(fieldName);

		public GridColumn ColumnByName(string name) => List.Cast<GridColumn>().FirstOrDefault(c => c.Name == name);

		public GridColumn ColumnByFieldName(string fieldName) => List.Cast<GridColumn>().FirstOrDefault(c => c.FieldName == fieldName);

		public int Add(GridColumn column) => List.Add(column);

		public GridColumn AddField(string fieldName)
		{
			var column = new GridColumn { FieldName = fieldName, Caption = fieldName, Visible = true };
			Add(column);
			return column;
		}

		public void AddRange(GridColumn[] columns)
		{
			foreach (var column in columns)
				List.Add(column);
		}

		public int IndexOf(GridColumn column) => List.IndexOf(column);

		public bool Contains(GridColumn column) => List.Contains(column);

		public void Remove(GridColumn column) => List.Remove(column);

		protected override void OnInsertComplete(int index, object value)
		{
			var column = (GridColumn)value;
			column.View = _view;
			column.Changed += _view.OnColumnChanged;
			_view.OnColumnChanged(column, EventArgs.Empty);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((GridColumn)value).Changed -= _view.OnColumnChanged;
			_view.OnColumnChanged(value, EventArgs.Empty);
		}

		protected override void OnClearComplete() => _view.OnColumnChanged(this, EventArgs.Empty);
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public class CellValueChangedEventArgs : EventArgs
	{
		public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
		{
			RowHandle = rowHandle;
			Column = column;
			Value = value;
		}

		public int RowHandle { get; }

		public GridColumn Column { get; }

		public object Value { get; }
	}

	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

	public class RowObjectEventArgs : EventArgs
	{
		public RowObjectEventArgs(int rowHandle, object row)
		{
			RowHandle = rowHandle;
			Row = row;
		}

		public int RowHandle { get; }

		public object Row { get; }
	}

	public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);

	public class FocusedRowChangedEventArgs : EventArgs
	{
		public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
		{
			PrevFocusedRowHandle = prevFocusedRowHandle;
			FocusedRowHandle = focusedRowHandle;
		}

		public int PrevFocusedRowHandle { get; }

		public int FocusedRowHandle { get; }
	}

	public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

	public class CustomColumnDataEventArgs : EventArgs
	{
		internal CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData)
		{
			Column = column;
			ListSourceRowIndex = listSourceRowIndex;
			Row = row;
			Value = value;
			IsGetData = isGetData;
		}

		public GridColumn Column { get; }

		public int ListSourceRowIndex { get; }

		public object Row { get; }

		public object Value { get; set; }

		public bool IsGetData { get; }

		public bool IsSetData => !IsGetData;
	}

	public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

	public class BaseView : Component, ISupportInitialize
	{
		public string Name { get; set; }

		public GridControl GridControl { get; set; }

		public virtual void BeginInit()
		{
		}

		public virtual void EndInit() => GridControl?.Rebuild();

		/// <summary>
		/// BeginUpdate does nothing here. DevExpress holds off repainting the view until the
		/// matching EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
		}

		public void EndUpdate() => Invalidate();

		public void Invalidate() => GridControl?.Grid.Invalidate();
	}

	public class ColumnViewOptionsBehavior
	{
		public bool Editable { get; set; } = true;

		public bool ReadOnly { get; set; }

		public DefaultBoolean AllowAddRows { get; set; }

		public DefaultBoolean AllowDeleteRows { get; set; }
	}

	public class ColumnViewOptionsSelection
	{
		public bool MultiSelect { get; set; }

		public bool EnableAppearanceFocusedCell { get; set; } = true;

		public bool EnableAppearanceFocusedRow { get; set; } = true;
	}

	public class ColumnViewOptionsLayoutColumns
	{
		public bool AddNewColumns { get; set; } = true;

		public bool RemoveOldColumns { get; set; } = true;
	}

	public class ColumnViewOptionsLayout
	{
		public ColumnViewOptionsLayoutColumns Columns { get; } = new ColumnViewOptionsLayoutColumns();
	}

	/// <summary>
	/// A view of columns over the rows of the data source, shown by the grid's DataGridView.
	/// </summary>
	public class ColumnView : BaseView
	{
		private readonly Dictionary<DataGridViewColumn, GridColumn> _columnsByGridColumn = new Dictionary<DataGridViewColumn, GridColumn>();
		private DataGridView _grid;
		private int _focusedRowHandle = -1;

		public ColumnView()
		{
			Columns = new GridColumnCollection(this);
		}

		public GridColumnCollection Columns { get; }

		public ColumnViewOptionsBehavior OptionsBehavior { get; } = new ColumnViewOptionsBehavior();

		public ColumnViewOptionsSelection OptionsSelection { get; } = new ColumnViewOptionsSelection();

		public ColumnViewOptionsLayout OptionsLayout { get; } = new ColumnViewOptionsLayout();

		public event CellValueChangedEventHandler CellValueChanged;

		public event CellValueChangedEventHandler CellValueChanging;

		public event FocusedRowChangedEventHandler FocusedRowChanged;

		public event RowObjectEventHandler RowUpdated;

		public event EventHandler ShownEditor;

		public event EventHandler HiddenEditor;

		public event CustomColumnDataEventHandler CustomUnboundColumnData;

		public event InitNewRowEventHandler InitNewRow;

		private BaseEdit _activeEditor;
		private int _editorRow;
		private GridColumn _editorColumn;

		/// <summary>
		/// The editor the focused cell is edited with, while it is edited: the editor of the
		/// column's button or list item, placed over the cell.
		/// </summary>
		public BaseEdit ActiveEditor => _activeEditor;

		public GridColumn FocusedColumn
		{
			get => _grid?.CurrentCell != null && _columnsByGridColumn.TryGetValue(_grid.Columns[_grid.CurrentCell.ColumnIndex], out var column) ? column : null;
			set
			{
				var gridColumn = _columnsByGridColumn.FirstOrDefault(p => p.Value == value).Key;
				if (gridColumn != null && FocusedRowHandle >= 0)
					_grid.CurrentCell = _grid.Rows[FocusedRowHandle].Cells[gridColumn.Index];
			}
		}

		public int FocusedRowHandle
		{
			get => _grid?.CurrentCell?.RowIndex ?? _focusedRowHandle;
			set
			{
				_focusedRowHandle = value;
				if (_grid != null && value >= 0 && value < _grid.Rows.Count)
				{
					var cell = _grid.Rows[value].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
					if (cell != null)
						_grid.CurrentCell = cell;
				}
			}
		}

		public int RowCount => _grid?.Rows.Count ?? 0;

		public int DataRowCount => List?.Count ?? 0;

		public object DataSource => GridControl?.DataSource;

		private IList List => GridControl?.Binding.List;

		public object GetRow(int rowHandle) => rowHandle >= 0 && List != null && rowHandle < List.Count ? List[rowHandle] : null;

		public object GetFocusedRow() => GetRow(FocusedRowHandle);

		/// <summary>
		/// In this stub a row handle always equals the data source index, because the stub neither
		/// sorts, groups nor filters. In DevExpress the two differ once rows are sorted or grouped,
		/// and group rows get negative handles.
		/// </summary>
		public int GetRowHandle(int dataSourceIndex) => dataSourceIndex;

		public int GetDataSourceRowIndex(int rowHandle) => rowHandle;

		public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < RowCount;

		public int[] GetSelectedRows()
		{
			if (_grid == null)
				return new int[0];
			var rows = _grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index)
				.Concat(_grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex))
				.Where(i => i >= 0 && i < DataRowCount).Distinct().OrderBy(i => i).ToArray();
			if (rows.Length == 0 && FocusedRowHandle >= 0 && FocusedRowHandle < DataRowCount)
				rows = new[] { FocusedRowHandle };
			return rows;
		}

		public void SelectRow(int rowHandle)
		{
			if (_grid != null && rowHandle >= 0 && rowHandle < _grid.Rows.Count)
				_grid.Rows[rowHandle].Selected = true;
		}

		public void ClearSelection() => _grid?.ClearSelection();

		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			var row = GetRow(rowHandle);
			if (row == null || column == null)
				return null;
			var property = Property(row, column.FieldName);
			if (property != null)
				return property.GetValue(row);
			var gridColumn = _columnsByGridColumn.FirstOrDefault(p => p.Value == column).Key;
			return gridColumn == null ? null : _grid.Rows[rowHandle].Cells[gridColumn.Index].Value;
		}

		public object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, Columns[fieldName]);

		/// <summary>
		/// Here this gives only the value's ToString. DevExpress gives the text the cell shows,
		/// with its DisplayFormat and repository item applied.
		/// </summary>
		public string GetRowCellDisplayText(int rowHandle, GridColumn column) => GetRowCellValue(rowHandle, column)?.ToString() ?? string.Empty;

		public void SetRowCellValue(int rowHandle, GridColumn column, object value)
		{
			var row = GetRow(rowHandle);
			if (row == null || column == null)
				return;
			var property = Property(row, column.FieldName);
			if (property != null && !property.IsReadOnly)
				property.SetValue(row, value);
			else
				SetUnbound(column, rowHandle, row, value);
			GridControl.Binding.ResetItem(rowHandle);
			CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
		}

		public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, Columns[fieldName], value);

		public void DeleteRow(int rowHandle)
		{
			if (List != null && rowHandle >= 0 && rowHandle < List.Count && !List.IsFixedSize)
				GridControl.Binding.RemoveAt(rowHandle);
		}

		public void DeleteSelectedRows()
		{
			foreach (var rowHandle in GetSelectedRows().OrderByDescending(i => i))
				DeleteRow(rowHandle);
		}

		public void AddNewRow()
		{
			if (GridControl == null)
				return;
			GridControl.Binding.AddNew();
			int rowHandle = List.Count - 1;
			InitNewRow?.Invoke(this, new InitNewRowEventArgs(rowHandle));
			FocusedRowHandle = rowHandle;
		}

		public void RefreshData()
		{
			if (GridControl == null)
				return;
			GridControl.Binding.ResetBindings(false);
			FillUnbound();
		}

		public bool PostEditor()
		{
			CommitEditor();
			return _grid?.EndEdit() ?? true;
		}

		public void CloseEditor()
		{
			CommitEditor();
			_grid?.EndEdit();
		}

		public void HideEditor() => _grid?.CancelEdit();

		public void ShowEditor() => _grid?.BeginEdit(true);

		public bool UpdateCurrentRow() => PostEditor();

		/// <summary>
		/// The body is empty because this stub has no group rows. In DevExpress this expands every
		/// group row.
		/// </summary>
		public void ExpandAllGroups()
		{
		}

		internal void OnColumnChanged(object sender, EventArgs e) => GridControl?.Rebuild();

		private static PropertyDescriptor Property(object row, string fieldName) =>
			string.IsNullOrEmpty(fieldName) ? null : TypeDescriptor.GetProperties(row).Find(fieldName, false);

		/// <summary>
		/// Shows the data source with the view's visible columns.
		/// </summary>
		internal void Bind(object dataSource)
		{
			var control = GridControl;
			if (control == null)
				return;
			if (_grid == null)
			{
				_grid = control.Grid;
				_grid.CellValueChanged += OnGridCellValueChanged;
				_grid.CurrentCellDirtyStateChanged += OnCurrentCellDirtyStateChanged;
				_grid.EditingControlShowing += (sender, e) => ShownEditor?.Invoke(this, EventArgs.Empty);
				_grid.CellEndEdit += (sender, e) => HiddenEditor?.Invoke(this, EventArgs.Empty);
				_grid.CellBeginEdit += OnCellBeginEdit;
				_grid.CellFormatting += OnCellFormatting;
				_grid.Scroll += (sender, e) => CloseEditor();
				_grid.RowValidated += (sender, e) =>
				{
					if (e.RowIndex >= 0 && e.RowIndex < DataRowCount)
						RowUpdated?.Invoke(this, new RowObjectEventArgs(e.RowIndex, GetRow(e.RowIndex)));
				};
				_grid.CurrentCellChanged += (sender, e) =>
				{
					int current = FocusedRowHandle;
					if (current != _focusedRowHandle)
					{
						int previous = _focusedRowHandle;
						_focusedRowHandle = current;
						FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, current));
					}
				};
				_grid.UserAddedRow += (sender, e) => InitNewRow?.Invoke(this, new InitNewRowEventArgs(Math.Max(0, e.Row.Index - 1)));
				_grid.DataBindingComplete += (sender, e) => FillUnbound();
			}

			_grid.Columns.Clear();
			_columnsByGridColumn.Clear();
			foreach (var column in Columns.Cast<GridColumn>().Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
			{
				DataGridViewColumn gridColumn = column.ColumnEdit is RepositoryItemCheckEdit
					? new DataGridViewCheckBoxColumn { ThreeState = ((RepositoryItemCheckEdit)column.ColumnEdit).AllowGrayed }
					: (DataGridViewColumn)new DataGridViewTextBoxColumn();
				gridColumn.Name = column.Name ?? column.FieldName;
				gridColumn.HeaderText = column.Caption ?? column.FieldName;
				gridColumn.DataPropertyName = column.FieldName;
				gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
				gridColumn.MinimumWidth = Math.Max(2, column.MinWidth);
				gridColumn.ReadOnly = !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly;
				_columnsByGridColumn[gridColumn] = column;
				_grid.Columns.Add(gridColumn);
			}
			_grid.MultiSelect = OptionsSelection.MultiSelect;
			_grid.ColumnHeadersVisible = !(this is GridView view) || view.OptionsView.ShowColumnHeaders;
			_grid.RowHeadersVisible = !(this is GridView indicatorView) || indicatorView.OptionsView.ShowIndicator;
			// The new item row is a button under the grid that adds a row (the DataGridView's own
			// new row is left off: Mono's moves the current cell into it while rows are bound).
			control.ShowNewRowButton(this is GridView addView && addView.OptionsView.NewItemRowPosition != NewItemRowPosition.None
				&& OptionsBehavior.AllowAddRows != DefaultBoolean.False && OptionsBehavior.Editable, AddNewRow);

			if (!ReferenceEquals(control.Binding.DataSource, dataSource) || dataSource == null)
			{
				control.Binding.DataSource = dataSource ?? (object)new object[0];
				_grid.DataSource = control.Binding;
			}
			FillUnbound();
		}

		/// <summary>
		/// A cell of a column with a button or list item is edited by that item's editor (a
		/// ButtonEdit or ComboBoxEdit sharing the item's settings and events) placed over the
		/// cell; its value goes to the row when it loses the focus or Enter is pressed.
		/// </summary>
		private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			if (!_columnsByGridColumn.TryGetValue(_grid.Columns[e.ColumnIndex], out var column) || !(column.ColumnEdit is RepositoryItemButtonEdit item))
				return;
			e.Cancel = true;
			CommitEditor();
			BaseEdit editor = item is RepositoryItemComboBox ? new ComboBoxEdit() : item is RepositoryItemSpinEdit ? new SpinEdit() : (BaseEdit)new ButtonEdit();
			editor.UseProperties(item);
			editor.EditValue = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
			editor.IsModified = false;
			editor.Bounds = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
			_activeEditor = editor;
			_editorRow = e.RowIndex;
			_editorColumn = column;
			_grid.Controls.Add(editor);
			editor.Focus();
			editor.Leave += (s, a) => CommitEditor();
			editor.KeyDown += (s, a) =>
			{
				if (a.KeyCode == Keys.Enter)
					CommitEditor();
				else if (a.KeyCode == Keys.Escape)
					HideActiveEditor();
			};
			ShownEditor?.Invoke(this, EventArgs.Empty);
		}

		private void CommitEditor()
		{
			var editor = _activeEditor;
			if (editor == null)
				return;
			if (editor.IsModified)
				SetRowCellValue(_editorRow, _editorColumn, editor.EditValue);
			HideActiveEditor();
		}

		private void HideActiveEditor()
		{
			var editor = _activeEditor;
			if (editor == null)
				return;
			_activeEditor = null;
			_grid.Controls.Remove(editor);
			editor.Dispose();
			HiddenEditor?.Invoke(this, EventArgs.Empty);
		}

		private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.ColumnIndex < 0 || !_columnsByGridColumn.TryGetValue(_grid.Columns[e.ColumnIndex], out var column) || column.ColumnEdit == null || column.ColumnEdit is RepositoryItemCheckEdit)
				return;
			e.Value = column.ColumnEdit.GetDisplayText(this, e.Value);
			e.FormattingApplied = true;
		}

		private void FillUnbound()
		{
			if (_grid == null || List == null)
				return;
			foreach (var pair in _columnsByGridColumn)
			{
				if (pair.Key.Index < 0 || (List.Count > 0 && Property(List[0], pair.Value.FieldName) != null))
					continue;
				for (int i = 0; i < List.Count && i < _grid.Rows.Count; i++)
				{
					var e = new CustomColumnDataEventArgs(pair.Value, i, List[i], null, true);
					CustomUnboundColumnData?.Invoke(this, e);
					if (e.Value != null)
						_grid.Rows[i].Cells[pair.Key.Index].Value = e.Value;
				}
			}
		}

		private void SetUnbound(GridColumn column, int rowHandle, object row, object value)
		{
			CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, rowHandle, row, value, false));
			var gridColumn = _columnsByGridColumn.FirstOrDefault(p => p.Value == column).Key;
			if (gridColumn != null && rowHandle < _grid.Rows.Count)
				_grid.Rows[rowHandle].Cells[gridColumn.Index].Value = value;
		}

		/// <summary>
		/// A check box takes its new value at once, as the editor of its item: the item's
		/// CheckedChanged comes from a CheckEdit that holds the value.
		/// </summary>
		private void OnCurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			if (!(_grid.CurrentCell is DataGridViewCheckBoxCell cell) || !_grid.IsCurrentCellDirty)
				return;
			_grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			if (_columnsByGridColumn.TryGetValue(_grid.Columns[cell.ColumnIndex], out var column) && column.ColumnEdit is RepositoryItemCheckEdit item)
			{
				var editor = new CheckEdit();
				editor.UseProperties(item);
				editor.Checked = Convert.ToBoolean(cell.EditedFormattedValue);
				item.RaiseCheckedChanged(editor);
			}
			_grid.EndEdit();
		}

		private void OnGridCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0 || !_columnsByGridColumn.TryGetValue(_grid.Columns[e.ColumnIndex], out var column))
				return;
			var value = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
			var row = GetRow(e.RowIndex);
			if (row != null && Property(row, column.FieldName) == null)
				CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, e.RowIndex, row, value, false));
			CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(e.RowIndex, column, value));
		}
	}

}

namespace DevExpress.XtraGrid.Views.Grid
{
	public enum NewItemRowPosition { None, Top, Bottom }

	public enum GroupFooterShowMode { Hidden, VisibleIfExpanded, VisibleAlways }

	public class InitNewRowEventArgs : EventArgs
	{
		public InitNewRowEventArgs(int rowHandle) => RowHandle = rowHandle;

		public int RowHandle { get; }
	}

	public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

	public class GridOptionsView
	{
		/// <summary>
		/// ShowGroupPanel is stored, but this stub draws no group panel. DevExpress shows one above
		/// the column headers by default.
		/// </summary>
		public bool ShowGroupPanel { get; set; } = true;

		public bool ShowIndicator { get; set; } = true;

		public bool ShowColumnHeaders { get; set; } = true;

		public DefaultBoolean ShowHorizontalLines { get; set; }

		public DefaultBoolean ShowVerticalLines { get; set; }

		public bool ShowGroupExpandCollapseButtons { get; set; } = true;

		public bool ShowDetailButtons { get; set; } = true;

		public bool AutoWidth { get; set; } = true;

		public bool ColumnAutoWidth { get; set; } = true;

		public NewItemRowPosition NewItemRowPosition { get; set; }

		public GroupFooterShowMode GroupFooterShowMode { get; set; }
	}

	public class GridOptionsMenu
	{
		public bool EnableColumnMenu { get; set; } = true;

		public bool EnableFooterMenu { get; set; } = true;

		public bool EnableGroupPanelMenu { get; set; } = true;

		public bool ShowDateTimeGroupIntervalItems { get; set; } = true;

		public bool ShowGroupSortSummaryItems { get; set; } = true;

		public bool ShowGroupSummaryEditorItem { get; set; }
	}

	public class GridOptionsCustomization
	{
		public bool AllowGroup { get; set; } = true;

		public bool AllowFilter { get; set; } = true;

		public bool AllowSort { get; set; } = true;

		public bool AllowColumnMoving { get; set; } = true;

		public bool AllowRowSizing { get; set; }

		public bool AllowQuickHideColumns { get; set; } = true;
	}

	public class GridView : ColumnView
	{
		public GridView()
		{
		}

		public GridView(GridControl gridControl) => GridControl = gridControl;

		public GridOptionsView OptionsView { get; } = new GridOptionsView();

		public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();

		public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();

		/// <summary>
		/// Sizes each column to its shown cells.
		/// </summary>
		public void BestFitColumns() => GridControl?.Grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
	}
}

namespace DevExpress.XtraGrid.Views.Layout
{
	/// <summary>
	/// The ColumnView code shows this view as a plain grid in this stub. DevExpress's LayoutView
	/// shows each row as a card.
	/// </summary>
	public class LayoutView : ColumnView
	{
	}
}
