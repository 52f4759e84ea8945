using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;

namespace GetReferenceObjects
{
    // классы для выноса функций в отдельный файл
    public static class ObjectsFinder
    {
        /// <summary>
        /// Функция, выбирающая из списка иерархических ссылок элементы с нужным именем класса
        /// </summary>
        /// <param name="filter"> фильтр для выборки объектов </param>
        /// <param name="sortMethod"> тип сортировки объектов </param>
        /// <param name="order"> порядок для сортировки (имен классов, параметров) </param>
        /// <returns> возвращает список объектов с набором возможных путей к объекту: путь - родитель + сброка обжекта, обжект, суммарная и максимальная кратность каждого родителя и всего пути в целом</returns>
        public static List<ReferenceObjectWithData> FindObjects(ReferenceObject obj, Func<ReferenceObject, bool> filter = null, SortMethod sortMethod = SortMethod.None, List<string> order = null)
        {
            Comparison<ReferenceObject> comparison = null;

            switch (sortMethod)
            {
                case SortMethod.Classes:
                    {
                        // Without an order list, class sorting is skipped and the results keep
                        // their discovery order.
                        if (order != null)
                        {
                            // SortOrder is static and shared, so this assignment affects every
                            // later comparison, including calls made by other callers.
                            ReferenceObjectCompare.SortOrder = order;
                            comparison = ReferenceObjectCompare.ByClasses;
                        }
                        break;
                    }

                case SortMethod.DenotationName:
                    {
                        comparison = ReferenceObjectCompare.ByDenotationName;
                        break;
                    }

                case SortMethod.ParametersOrder:
                    {
                        // Without an order list, parameter sorting is skipped and the results keep
                        // their discovery order.
                        if (order != null)
                        {
                            ReferenceObjectCompare.SortOrder = order;
                            comparison = ReferenceObjectCompare.ByParametersOrder;
                        }
                        break;
                    }
            }
            // The order argument is passed on but the overload below does not read it; only the
            // static SortOrder set above affects sorting.
            return FindObjects(obj, filter, comparison, order);
        }

        /// <summary>
        /// Функция, выбирающая из списка иерархических ссылок элементы с нужным именем класса
        /// </summary>
        /// <param name="filter"> фильтр, выбирающий объекты для включения в результат </param>
        /// <param name="comparison"> функция-компаратор объектов </param>
        /// <param name="order"> порядок для сортировки (имен классов, параметров) </param>
        /// <returns> возвращает список объектов с набором возможных путей к объекту: путь - родитель + сброка обжекта, обжект, суммарная и максимальная кратность каждого родителя и всего пути в целом</returns>
        public static List<ReferenceObjectWithData> FindObjects(ReferenceObject obj, Func<ReferenceObject, bool> filter, Comparison<ReferenceObject> comparison,
                                                                List<string> order = null)
        {
            List<ReferenceObjectWithData> resultList = new List<ReferenceObjectWithData>();
            FindAllChildren(obj, resultList);

            // Filtering runs after the full walk, so objects that are filtered out still pass
            // their quantities on to their children.
            if (filter != null)
                resultList = resultList.Where(objData => filter(objData.TargetObject)).ToList();

            if (comparison != null)
            {
                // The same comparison orders both the result list and each entry's parent list, so
                // parents come out in the same order as the objects themselves.
                resultList.Sort(new ReferenceObjectWithDataComparer(comparison));
                foreach (List<ReferenceObject> refObjList in resultList.Select(d => d.Parents))
                {
                    refObjList.Sort(comparison);
                }
            }
           
            return resultList;
        }


        private static void FindAllChildren(ReferenceObject obj, List<ReferenceObjectWithData> resultList, int countKoeff = 1)
        {
            foreach (ComplexHierarchyLink childLink in obj.Children.GetHierarchyLinks())
            {
                ReferenceObject childObj = childLink.ChildObject;
                ReferenceObject parentObj = childLink.ParentObject;
                // Quantity on the link is stored as a double and truncated to int, so a fractional
                // quantity like 2.5 becomes 2 before it is multiplied.
                int countOfChildInParent = (int)(double)childLink[new Guid("3f5fc6c8-d1bf-4c3d-b7ff-f3e636603818")].Value;
                // Quantities multiply down the tree: 3 assemblies each holding 4 parts gives 12
                // parts for this link, and that product is passed on as the coefficient for deeper
                // levels.
                countOfChildInParent *= countKoeff;

                // One entry per distinct child object; a component reached through several parents
                // or links collects all of them on the same entry instead of appearing twice.
                ReferenceObjectWithData foundObj = resultList.FirstOrDefault(d=> d.TargetObject == childObj);
                if (foundObj == null)
                {
                    // создаем новый обжект
                    foundObj = new ReferenceObjectWithData(childObj, countOfChildInParent, parentObj);
                    resultList.Add(foundObj);
                }
                else
                {
                    // добавляем parent
                    foundObj.Add(parentObj, countOfChildInParent); 
                }

                // Recursion follows every link, so a shared subassembly is walked once per
                // occurrence and its children are counted again each time; a cycle in the
                // structure would never end.
                FindAllChildren(childObj, resultList, countOfChildInParent);
            }
        }
    }

    // сравняватель тверд обжект в контейнеры
    public class ReferenceObjectWithDataComparer : Comparer<ReferenceObjectWithData>
    {
        private Comparison<ReferenceObject> _comparison;

        public ReferenceObjectWithDataComparer(Comparison<ReferenceObject> comparison)
        {
            _comparison = comparison;
        }

        public override int Compare(ReferenceObjectWithData firstData, ReferenceObjectWithData secondData)
        {
            ReferenceObject first = firstData.TargetObject;
            ReferenceObject second = secondData.TargetObject;

            return _comparison(first, second);
        }
    }

    // ОДИН из множества вариантов сортировки
    public class ReferenceObjectCompare
    {
        private static List<string> sortOrder;

        public static List<string> SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; }
        }

        public static int ByClasses(ReferenceObject first, ReferenceObject second)
        {
            int firstIndex = SortOrder.IndexOf(first.Class.Name);
            // Class names missing from the order list get index 100, which puts them after listed
            // classes as long as the list has fewer than 100 entries.
            if (firstIndex < 0)
                firstIndex = 100;

            int secondIndex = SortOrder.IndexOf(second.Class.Name);
            if (secondIndex < 0)
                secondIndex = 100;

            int result = firstIndex.CompareTo(secondIndex);

            // Objects of equal class rank fall back to designation, then name.
            if (result == 0)
                result = ByDenotationName(first, second);

            return result;
        }

        public static int ByDenotationName(ReferenceObject first, ReferenceObject second)
        {
            // Designation decides first and name only breaks ties; String.Compare uses the current
            // culture.
            int result = String.Compare(first.GetObjectValue("Обозначение", false).ToString(), second.GetObjectValue("Обозначение", false).ToString());

            if (result == 0)
                result = String.Compare(first.GetObjectValue("Наименование", false).ToString(), second.GetObjectValue("Наименование", false).ToString());

            return result;
        }

        public static int ByParametersOrder(ReferenceObject first, ReferenceObject second)
        {
            int result = 0;

            int i = 0;
            // Parameters are tried in list order and the first one that differs decides; an empty
            // list leaves every pair equal.
            while (result == 0 && i < sortOrder.Count)
            {
                double firstNum, secondNum;
                // Each parameter compares numerically only when both values parse as doubles;
                // otherwise it compares as text, so "10" and "9a" are ordered as strings.
                if (double.TryParse(first.GetObjectValue(sortOrder[i], false).ToString(), out firstNum) &&
                    double.TryParse(second.GetObjectValue(sortOrder[i], false).ToString(), out secondNum))
                    result = firstNum.CompareTo(secondNum);
                else
                    result = String.Compare(first.GetObjectValue(sortOrder[i], false).ToString(), second.GetObjectValue(sortOrder[i], false).ToString());
                i++;
            }
            return result;
        }
    }

    public enum SortMethod
    {
        None,
        Classes,
        DenotationName,
        ParametersOrder
    }
}
