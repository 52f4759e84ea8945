using System;
using System.Collections.Generic;
using static System.Environment;
using System.Linq;
using System.Data.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Common;
using System.Data;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
  /// <summary>
  /// Builds and runs the "has children" query and stores its rows in the cache as ranges of object
  /// ids, kept apart for folders and non-folders.
  /// </summary>
  static class ChildObjectsCacheDbReader
  {
    #region Data

    internal const string AllChildInfoCteName = "AllChildInfo";

    internal const string TermBlockObjects = "ChildObjectsBlock";

    /// <summary>
    /// Поле в результирующих таблицах, содержащее информацию о наличии дочерних элементов.
    /// </summary>
    internal const string HasChildrenColumnName = "HasChildren";

    internal const string HasChildrenQueryName = "HasChildrenQuery";

    internal const string ParentIdMinColumnName = "s_ParentID_Min";

    internal const string ParentIdMaxColumnName = "s_ParentID_Max";

    internal const string ParentIdGroupColumnName = "s_ParentID_Group";

    /// <summary>
    /// Above this many requested ids a point read is dropped and the whole cache is reloaded
    /// instead.
    /// </summary>
    internal const int MaxObjectsToRead = 5000;


    #endregion Data

    #region Main methods

    /// <summary>
    /// Чтение кэшу всех подчиненных объектов групповой таблицы указанного справочника. Вместе с ними для каждого получатся инфомация о том,
    /// имеет ли объект дочерних наследников.
    /// </summary>
    /// <param name="parameterGroup">Справочник.</param>
    internal static ClientReferenceChildsCache ReadObjects(ParameterGroup parameterGroup, SelectQueryBuilder selectHasChild, ClientReferenceChildsCache cache, List<int> objectIDs = null)
    {
      if (parameterGroup == null)
        throw new ArgumentNullException(nameof(parameterGroup));

      if (selectHasChild == null)
        throw new ArgumentNullException(nameof(selectHasChild));

      var db = selectHasChild.Database ?? throw new InvalidOperationException("Database");
      if (cache == null)
        throw new InvalidOperationException("cache");

      // The query is cloned so that the id terms added below do not change the caller's builder.
      var queryHasChildren = CloneHelper.Clone(selectHasChild, false) as SelectQueryBuilder ?? throw new InvalidOperationException("selectHasChild");
      //сначала задаем новый экземпляр DatabaseGateway, потом параметры
      queryHasChildren.Database = db;

      // A null list, or more than MaxObjectsToRead ids, leads to a full reload. An empty list runs
      // no query and returns the cache as it is.
      if (objectIDs != null && objectIDs.Count <= MaxObjectsToRead)
      {
        //разбиваем список на сегменты, т. к. в разных СУБД есть ограничение на максимальное количество членов в in(...) 
        var segmentSize = db.Features.MaxInListItemsCount;
        foreach (var segment in objectIDs.SplitBySegments(segmentSize))
        {
          ChildObjectsCacheQueryBuilder.AddOrReplaceObjectIdTerms(parameterGroup, queryHasChildren, segment);
          // Each segment runs one query, and only the ids of that segment are passed, so ids
          // outside the current segment are left alone.
          cache = InternalRead(queryHasChildren, cache, false, segment.ToList());
        }

        return cache;
      }
      else
      {
        //при точечной загрузке объёмом больше MaxObjectsToRead, тоже выполняем полное чтение для всех объектов
        cache.Clear();
        return InternalRead(queryHasChildren, cache, true);
      }
    }

    #endregion Main methods

    #region Help methods

    /// <summary>
    /// writeToSets clears the range lists before reading. A non-null objectIDs means a point read:
    /// ranges are merged in, and requested ids missing from the answer are cut out of the ranges
    /// afterwards.
    /// </summary>
    private static ClientReferenceChildsCache InternalRead(SelectQueryBuilder selectHasChild, ClientReferenceChildsCache cache, bool writeToSets, List<int> objectIDs = null)
    {
      //дожидаемся конца загрузки данных в кэш, если загрузка выполняется в другом потоке
      if (cache.IsLoading && cache.LoaderThreadId != CurrentManagedThreadId && cache.WaitForLoading(60000))
        return cache;

      var pointedReading = objectIDs != null;


      // Holds every id covered by a returned range. Subtracting it from objectIDs gives the
      // requested ids the query did not return.
      var hashSetExisted = pointedReading ? new HashSet<int>(objectIDs.Count) : null;
      var objectIDsProcessed = pointedReading ? new bool[objectIDs.Count] : null;
      var processedObjectIDsCounter = 0;

      try
      {
        // Loading is always ended in the finally block, even when the query throws.
        cache.BeginLoading();

        // A single SetInt is reused for every row through Init, so no new one is made per row.
        SetInt setInt = new SetInt(0, 0, ObjectChildInfo.None);
        using (var session = selectHasChild.Database.CreateSession())
        {
          if (writeToSets)
          {
            var estimatedObjectsCount = EstimatedObjectsCountCache.Instance.TryGetReferenceObjectsCount(cache.ReferenceId);
            if (estimatedObjectsCount < 0 || EstimatedObjectsCountCache.Instance.IsEmpty)
            {
              if (EstimatedObjectsCountCache.Instance.CanReloadCache(selectHasChild.Database))
              {
                EstimatedObjectsCountCache.Instance.ReloadCache(selectHasChild.Database);
              }
              else
              {
                //выполняем запрос count для группы с подключением к кэшу, если очень срочно нужно определить количество объектов в группе
                selectHasChild.SelectMode = SelectMode.CountOnly;
                estimatedObjectsCount = selectHasChild.ExecuteInt();
                EstimatedObjectsCountCache.Instance.SetReferenceObjectsCount(cache.ReferenceId, estimatedObjectsCount);
              }
            }

            // The count is used only as a capacity hint. For example, 8000 objects gives 1000.
            cache.ClearSets(estimatedObjectsCount / 8);
          }

          // Set after the Count branch, because that branch switches the same builder into count
          // mode.
          selectHasChild.SelectMode = SelectMode.Select;

          //Считывание информации из запроса.
          using (var dataReader = selectHasChild.ExecuteReader())
          {
            while (dataReader.Read())
            {
              // Rows with a null minimum, maximum or flag are skipped.
              if (dataReader.IsDBNull(0) || dataReader.IsDBNull(1) || dataReader.IsDBNull(2))
                continue;

              var index = dataReader.GetInt32(0);
              var count = dataReader.GetInt32(1);
              // Column 1 holds the range's upper id, not a count: the query returns min, max and
              // the flag for runs of consecutive ids.
              var info = (ObjectChildInfo) dataReader.GetInt32(2);

              setInt.Init(index, count, info);
              var setObjects = info == ObjectChildInfo.NonFolder ? cache.SetsNonFolders : cache.SetsFolders;
              setInt.MoveToSetsList(setObjects, pointedReading);

              if (pointedReading)
              {
                //в pointedReading читаем больше требуемых элементов, поэтому их нужно выделить в отдельный hashSet
                //в запросе - id между start и end, но не обязательно все из них являются дочерними узлами 
                for (var j = index; j <= count; j++)
                  hashSetExisted.Add(j);

                //отмечаем объекты из objectIDs, попавшие в сегмент
                for (; processedObjectIDsCounter < objectIDsProcessed.Length && objectIDs[processedObjectIDsCounter] <= count; processedObjectIDsCounter++)
                {
                  if (objectIDs[processedObjectIDsCounter] >= index)
                    objectIDsProcessed[processedObjectIDsCounter] = true;
                }
              }
            }
          }

          return cache;
        }
      }
      finally
      {
        if (pointedReading)
        {
          // Ranges are trimmed in the finally block, so the cache is still corrected when reading
          // stops partway.
          ActualizeCacheSets(cache.SetsFolders, objectIDs, objectIDsProcessed);
          ActualizeCacheSets(cache.SetsNonFolders, objectIDs, objectIDsProcessed);

          //хэш сет записан только для проверки, которые объекты из objectIDs есть в ответе - путём вычитания множеств
          cache.RemoveFromNotActual(objectIDs.Except(hashSetExisted));
          if (hashSetExisted.Count > 0)
          {
            cache.RemoveFromNotActual(hashSetExisted);
            cache.RestoreFromRemoved(hashSetExisted);
          }
        }

        cache.EndLoading();
      }
    }

    /// <summary>
    /// Убирает из сегментов sets идентификаторы объектов из objectIDs, не попавших в ответ запроса,
    /// сужая или разбивая сегменты, в которые они входят.
    /// </summary>
    private static void ActualizeCacheSets(List<int> sets, List<int> objectIDs, bool[] objectIDsProcessed)
    {
      if (sets.Count > 0)
      {
        for (var iID = 0; iID < objectIDsProcessed.Length; iID++)
        {
          if (objectIDsProcessed[iID])
            continue;

          var id = objectIDs[iID];

          var iBegin = 0;
          var iEnd = sets.Count - 1;

          if (id < sets[iBegin] || id > sets[iEnd])
            continue;


          // The binary search finds the lowest index whose value equals id. If none is found,
          // iBegin ends as the insertion point.
          int iMiddle = -1;
          while (iBegin <= iEnd)
          {
            int index = iBegin + ((iEnd - iBegin) >> 1);
            var value = sets[index];
            if (id > value)
            {
              iBegin = index + 1;
            }
            else
            {
              if (id.Equals(value))
                iMiddle = index;

              iEnd = index - 1;
            }
          }

          if (iMiddle != -1)
          {
            var isLeftCornerPoint = true;
            // An odd index means id is a range end, so that end is pulled in by one. The step
            // below then checks whether the next range starts at id too.
            if ((iMiddle & 1) == 1)
            {
              sets[iMiddle]--;
              ++iMiddle;

              if (iMiddle == sets.Count)
                continue;

              isLeftCornerPoint = false;
            }

            if (!isLeftCornerPoint && sets[iMiddle] != id)
              continue;

            //точка совпадает с левой границей сета

            if (sets[iMiddle + 1] == id)
              sets.RemoveRange(iMiddle, 2);
            else
              sets[iMiddle]++;
          }
          else if ((iBegin & 1) == 1) //точка внутри сета, разбиваем его на два: до неё-1 и от неё+1
          {
            iMiddle = iBegin;
            sets.Insert(iMiddle, id - 1);
            sets.Insert(++iMiddle, id + 1);
          }

          if (sets.Count == 0)
            break;
        }
      }
    }

    #endregion Help methods    
  }
}
