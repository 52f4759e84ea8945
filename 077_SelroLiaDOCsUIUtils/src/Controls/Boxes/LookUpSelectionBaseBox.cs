using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    /// <summary>
    /// Handler of the look-up boxes' routed events.
    /// </summary>
    public delegate void LookUpViewHandler(object sender, LookUpViewArgs e);

    /// <summary>
    /// Base of the look-up boxes: a look-up editor whose drop-down holds a grid
    /// (LookUpGridSelectionBaseBox) or a tree (LookUpTreeSelectionBaseBox) of ILookUpViewItem items
    /// with Expand, OK, Cancel and Update buttons. OK (or a double click) takes the item focused in
    /// the drop-down as the editor's selection; Cancel closes it unchanged.
    /// </summary>
    public abstract class LookUpSelectionBaseBox : UserControl
    {
        public static readonly RoutedEvent FocusedRowChangedEvent = EventManager.RegisterRoutedEvent("FocusedRowChanged", RoutingStrategy.Direct, typeof(LookUpViewHandler), typeof(LookUpSelectionBaseBox));
        public static readonly RoutedEvent ExpandButtonClickEvent = EventManager.RegisterRoutedEvent("ExpandButtonClick", RoutingStrategy.Direct, typeof(LookUpViewHandler), typeof(LookUpSelectionBaseBox));
        public static readonly RoutedEvent UpdateButtonClickEvent = EventManager.RegisterRoutedEvent("UpdateButtonClick", RoutingStrategy.Direct, typeof(LookUpViewHandler), typeof(LookUpSelectionBaseBox));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable<ILookUpViewItem>), typeof(LookUpSelectionBaseBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((LookUpSelectionBaseBox)d).OnItemsSourceChanged()));

        public event LookUpViewHandler FocusedRowChanged
        {
            add { AddHandler(FocusedRowChangedEvent, value); }
            remove { RemoveHandler(FocusedRowChangedEvent, value); }
        }

        public event LookUpViewHandler ExpandButtonClick
        {
            add { AddHandler(ExpandButtonClickEvent, value); }
            remove { RemoveHandler(ExpandButtonClickEvent, value); }
        }

        public event LookUpViewHandler UpdateButtonClick
        {
            add { AddHandler(UpdateButtonClickEvent, value); }
            remove { RemoveHandler(UpdateButtonClickEvent, value); }
        }

        /// <summary>
        /// The items the editor and its drop-down show.
        /// </summary>
        public IEnumerable<ILookUpViewItem> ItemsSource
        {
            get => (IEnumerable<ILookUpViewItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Whether the drop-down's grid has been made (it is made the first time it opens).
        /// </summary>
        public bool IsPopupLoaded { get; private set; }

        public abstract LookUpEdit LookUpEdit { get; }

        protected abstract DataControlBase PopupControl { get; }

        protected abstract GridDataViewBase PopupView { get; }

        /// <summary>
        /// The item focused in the drop-down.
        /// </summary>
        public abstract ILookUpViewItem GetViewSelectedItem();

        protected abstract void SetShowAutoFilterRow(bool value);

        protected abstract void SetRowStyle(Style rowStyle);

        /// <summary>
        /// Called by the boxes' constructors once their XAML is loaded: the editor shows the items.
        /// </summary>
        protected void OnBoxInitialized()
        {
            LookUpEdit.ItemsSource = ItemsSource;
        }

        /// <summary>
        /// Called when the drop-down's grid is made: the grid shows the items.
        /// </summary>
        protected void OnPopupLookUpGridInitialized(Grid popupLookUpGrid)
        {
            IsPopupLoaded = true;
            if (PopupControl != null)
                PopupControl.ItemsSource = ItemsSource;
        }

        /// <summary>
        /// Closes the drop-down; with commit, the focused item becomes the editor's selection.
        /// </summary>
        protected void ClosePopup(bool commit)
        {
            if (commit)
                LookUpEdit.SelectedItem = GetViewSelectedItem();

            LookUpEdit.IsDropDownOpen = false;
        }

        protected void RaiseFocusedRowChangedEvent(ILookUpViewItem item)
        {
            RaiseEvent(new LookUpViewArgs(FocusedRowChangedEvent, item));
        }

        protected void OnExpandButtonClick(object sender)
        {
            RaiseEvent(new LookUpViewButtonArgs(ExpandButtonClickEvent, sender as Button, GetViewSelectedItem()));
        }

        protected void OnUpdateButtonClick(object sender)
        {
            RaiseEvent(new LookUpViewButtonArgs(UpdateButtonClickEvent, sender as Button, GetViewSelectedItem()));
        }

        /// <summary>
        /// A column of the drop-down's grid showing the items' field.
        /// </summary>
        protected T CreateColumn<T>(string header, string fieldName) where T : ColumnBase, new()
        {
            return new T { Header = header, FieldName = fieldName };
        }

        private void OnItemsSourceChanged()
        {
            if (LookUpEdit != null)
                LookUpEdit.ItemsSource = ItemsSource;
            if (IsPopupLoaded && PopupControl != null)
                PopupControl.ItemsSource = ItemsSource;
        }
    }
}
