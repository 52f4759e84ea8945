/*
 * Lookup box whose popup shows a DevExpress grid with a table view, which it hands to the base
 * LookUpSelectionBaseBox through the PopupControl and PopupView overrides. The grid and view are
 * found by name when the popup's Grid raises Initialized. At that point the columns gathered in
 * Columns are copied in and AllowLiveDataShaping is applied. Focused-row changes are passed on to
 * the base class. A row double-click or the OK button calls ClosePopup(true), and Cancel calls
 * ClosePopup(false).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
	/// <summary>
	/// Логика взаимодействия для LookUpGridSelectionBaseBox.xaml
	/// </summary>
	public partial class LookUpGridSelectionBaseBox : LookUpSelectionBaseBox
	{
		/// <summary>
		/// Both stay null until PopupLookUpGrid_Initialized runs, so every member that uses them
		/// needs the popup to have been created first.
		/// </summary>
		private GridControl _gridControl;
		private TableView _gridView;
		/// <summary>
		/// Copied into the grid once, at popup initialization, so columns added to this list
		/// afterwards do not reach the grid; use AddColumn then.
		/// </summary>
		private readonly List<GridColumn> _columns = new List<GridColumn>();

		public LookUpGridSelectionBaseBox()
			: base()
		{
			InitializeComponent();
			this.OnBoxInitialized();
		}

		private void PopupLookUpGrid_Initialized(object sender, EventArgs e)
		{
			Grid popupLookUpGrid = sender as Grid;
			_gridControl = (GridControl) popupLookUpGrid.FindName("gridControl");
			_gridView = (TableView) popupLookUpGrid.FindName("gridView");

			foreach (GridColumn column in Columns)
				_gridControl.Columns.Add(column);

			// A null value is passed straight to the grid, leaving its setting unspecified.
			this._gridControl.AllowLiveDataShaping = this.AllowLiveDataShaping;
			this.OnPopupLookUpGridInitialized(popupLookUpGrid);
		}

		public override LookUpEdit LookUpEdit => lookUpEdit;

		/// <summary>
		/// Управляющий таблицей
		/// </summary>
		public GridControl GridControl => _gridControl;

		/// <summary>
		/// Представление таблицы
		/// </summary>
		public TableView GridView => _gridView;

		protected override DataControlBase PopupControl => _gridControl;

		protected override GridDataViewBase PopupView => _gridView;

		/// <summary>
		/// Столбцы таблицы
		/// </summary>
		public List<GridColumn> Columns => _columns;

		public bool? AllowLiveDataShaping { get; set; }

		/// <summary>
		/// Добавить столбец отображаемый в таблице 
		/// </summary>
		public void AddColumn(GridColumn column) => _gridControl.Columns.Add(column);

		/// <summary>
		/// Добавить столбец отображаемый в таблице 
		/// </summary>
		/// <param name="header">Заголовок</param>
		/// <param name="fieldName">Имя поля</param>
		public GridColumn AddColumn(string header, string fieldName)
		{
			GridColumn column = CreateColumn<GridColumn>(header, fieldName);
			_gridControl.Columns.Add(column);
			return column;
		}

		private void GridView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		private void GridView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
		{
			// The row is cast with as, so a row object that is not an ILookUpViewItem is reported
			// as null.
			base.RaiseFocusedRowChangedEvent(e.RowData.Row as ILookUpViewItem);
		}

		private void GridView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
		{
			ClosePopup(true);
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			ClosePopup(true);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			ClosePopup(false);
		}

		private void ExpandButton_Click(object sender, RoutedEventArgs e)
		{
			OnExpandButtonClick(sender);
		}

		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
			OnUpdateButtonClick(sender);
		}

		public override ILookUpViewItem GetViewSelectedItem()
		{
			// Reads the selection from the grid the view belongs to; any item that is not an
			// ILookUpViewItem yields null.
			return _gridView.DataControl.SelectedItem as ILookUpViewItem;
		}

		protected override void SetShowAutoFilterRow(bool value)
		{
			_gridView.ShowAutoFilterRow = value;
		}

		protected override void SetRowStyle(Style rowStyle)
		{
			_gridView.RowStyle = rowStyle;
		}
	}
}
