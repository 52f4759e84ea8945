/*
 * Collection of column view models that adds change events for visibility, order and per-object
 * column values, each with a matching On method. It also covers closing, refreshing and property
 * descriptors for the columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnsCollection : ICollection<IColumnViewModel>
    {
        #region Events

        event EventHandler<IColumnChangedEventArgs> ColumnVisibilityChanged;
        event EventHandler<IColumnChangedEventArgs> ColumnOrderChanged;

        event EventHandler<IColumnObjectChangedArgs> ColumnObjectChanged;

        #endregion Events

        bool RaiseListChangedEvents { set; get; }

        void OnColumnOrderChanged(IColumnViewModel columnViewModel);

        void OnColumnVisibleChanged(IColumnViewModel columnViewModel);

        void Close();

        void RefreshColumns(CancellationToken cancellationToken);

        PropertyDescriptorCollection GetProperties();

        /// <summary>
        /// Pairs a column with the objects whose cells need updating, the same two values
        /// IColumnObjectChangedArgs carries to ColumnObjectChanged.
        /// </summary>
        void OnColumnObjectChanged(IColumnViewModel columnViewModel, IEnumerable<IDataObjectViewModel> uiObjects);
    }
}
