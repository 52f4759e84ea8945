/*
 * Keeps per-object child information for a hierarchical reference and hands it to loaded data. The
 * object id's sign carries the information: a positive id in a ConcurrentHashSet<int> marks an
 * object whose children are folders, a negative id marks one whose children are not, and having
 * neither means the information is unknown. FillDataSet copies the cache's answer for each loaded
 * object into a byte HasChildren column.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
  internal static class ChildObjectsCacheHelper
  {

    /// <summary>
    /// Заполняет дополнительные колонки для загрузки из кэша Parent - HasChild
    /// </summary>
    internal static void FillDataSet(ClientReferenceChildsCache cache, DynamicDataSet dynamicDataSet)
    {
      if (cache == null || cache.IsEmpty || dynamicDataSet == null || dynamicDataSet.Tables == null)
        return;

      // Only a table whose first column is the system Id and which also has a HasChildren column
      // after it is filled, so other tables of the data set are left alone.
      var table = dynamicDataSet.Tables.FirstOrDefault(
        dataTable => dataTable.IndexOf(RootReadAction.GetSystemFieldName(SystemFields.Id))== 0 && dataTable.IndexOf(ChildObjectsCacheDbReader.HasChildrenColumnName) > 0);
      if (table == null || table.RowCount == 0 || table.Columns.Count == 0)
        return;

      var indexColumn = table.IndexOf(RootReadAction.GetSystemFieldName(SystemFields.Id));
      var column = indexColumn >= 0 ? (Int32DynamicDataColumn)table.Columns[indexColumn] : null;
      if (column == null)
        return;

      var rowCount = table.RowCount;
      var columnValues = column.GetValues(rowCount);

      indexColumn = table.IndexOf(ChildObjectsCacheDbReader.HasChildrenColumnName);
      var columnHasChidren = indexColumn >= 0 ? (ByteDynamicDataColumn)table.Columns[indexColumn] : null;
      if(indexColumn < 0)
      {
        columnHasChidren = table.AddByteColumn(ChildObjectsCacheDbReader.HasChildrenColumnName);
      }

      for (var i = 0; i < rowCount; i++)
      {
        int objectId = columnValues[i];
        // Each row's value comes from the cache by object id, so rows whose object is not cached
        // get whatever GetObjectChildInfo returns for unknown ids.
        byte objectChildInfo = (byte)cache.GetObjectChildInfo(objectId);
        columnHasChidren.SetValue(ref i, objectChildInfo);
      }
    }

    /// <summary>
    /// Добавление объекта в ConcurrentHashSet, хранящий информацию о наличии дочерних узлов:
    /// 1) положительное значение ID - есть дочерние узлы (ObjectChildInfo.Folder)
    /// 2) отрицательное значение ID - дочерних узлов нет (ObjectChildInfo.NonFolder).
    /// При отсутствии информации о дочерних узлах объект удаляется из набора.
    /// </summary>
    internal static void AddOrUpdateParentObject(this ConcurrentHashSet<int> hashSet, int parentID, ObjectChildInfo hasChildren)
    {
      // The sign must not come from the caller, because it is used to encode the child
      // information. Math.Abs throws OverflowException for int.MinValue.
      parentID = Math.Abs(parentID);

      var hasChildrenConverted = ConvertHasChildrenToInt(parentID, hasChildren);
      if (hasChildrenConverted == null) //нужно удалить информацию о дочерних узлах
      {
        // With unknown information, both signed forms of the id are removed, so a stale Folder or
        // NonFolder mark cannot remain.
        hashSet.Remove(-parentID, parentID); //отрицательный и положительный элементы
      }
      else
      {
        // Example: parentID 7 with NonFolder converts to -7, so RemoveAdd gets 7 and -7, the
        // opposite-signed entry first and the new one second.
        hashSet.RemoveAdd(-hasChildrenConverted.Value, hasChildrenConverted.Value);
      }
    }

    internal static void RemoveParentObject(this ConcurrentHashSet<int> hashSet, int parentID)
    {
      hashSet?.Remove(-parentID, parentID);
    }

    /// <summary>
    /// Example: parentID -5 with Folder gives 5, with NonFolder gives -5, and with any other value
    /// gives null.
    /// </summary>
    internal static int? ConvertHasChildrenToInt(int parentID, ObjectChildInfo hasChildren)
    {
      switch (hasChildren)
      {
        case ObjectChildInfo.Folder:
          return Math.Abs(parentID);

        case ObjectChildInfo.NonFolder:
          return -Math.Abs(parentID);

        default:
          return null;
      }
    }
  }
}
