using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Представляет класс элемента пути к объекту, указывающего на тип "Начальный продукт" для классификатора "Изделия" собственников вариантов" и его унаследованных классификаторов.
    /// </summary>
    public sealed class StartProductPathItem : GroupPathItem
    {
        /// <summary>
        /// This is the token that Serialize writes outside Name mode.
        /// </summary>
        internal const string Id = "$StartProduct";

        private StartProductPathItem(GroupPathItem parent, ParameterGroup parameterGroup)
            : base(parent, parameterGroup)
        {
        }

        internal static StartProductPathItem Create(GroupPathItem parent)
        {
            // Without a products classifier on the connection no item is created, and the caller
            // receives null.
            var parameterGroup = parent.Group.Connection.References.ProductsClassifier?.ParameterGroup;

            if (parameterGroup != null)
            {
                return new StartProductPathItem(parent, parameterGroup);
            }

            return null;
        }

        internal static string DefaultName
        {
            get
            {
                return Texts.StartProductPath;
            }
        }

        /// <summary>
        /// Возвращает имя параметра в пути к объекту.
        /// </summary>
        public override string Name
        {
            get
            {
                return DefaultName;
            }
        }

        /// <summary>
        /// Возвращает тип элемента пути к объекту.
        /// </summary>
        public override PathItemType Type
        {
            get
            {
                return PathItemType.StartProduct;
            }
        }

        /// <summary>
        /// Возвращает значение, показывающее поддерживается ли данный тип элемента пути узлом типа <see cref="PathItemType.Search"/> для построения дерева вхождений найденного значения.
        /// </summary>
        public override SupportSearchTypes SupportSearchType
        {
            get
            {
                return SupportSearchTypes.Supported;
            }
        }

        /// <summary>
        /// Создает новый объект <see cref="PathItem"/>, являющийся копией текущего объекта.
        /// </summary>
        /// <param name="parent">Родительский элемент</param>
        /// <returns>Копированный объект</returns>
        protected override PathItem Clone(PathItem parent)
        {
            // The parent must be an ApplicabilityPathItem, otherwise this cast throws
            // InvalidCastException.
            var newPathItem = new StartProductPathItem((ApplicabilityPathItem)parent, Group);

            CopyTo(newPathItem);

            return newPathItem;
        }

        /// <summary>
        /// Возвращает значение объекта по индексу элемента пути к объекту <paramref name = "index" /> и/или его вхождению: ссылке на объект <paramref name = "link" />, "родители" которого рассматриваются.
        /// </summary>
        /// <param name = "index">Индекс элемента пути к объекту</param>
        /// <param name = "settings">Настройки расчетов путей к объекту</param>
        /// <param name = "object">Объект, который рассматривается</param>
        /// <param name = "link">Ссылка на объект, определенная в параметре "Иерархическая связь", у которой рассматриваются "родители"</param>
        /// <param name = "objectInstance">Экземпляр объекта - вставка объекта в документ, копирование объекта</param>
        /// <returns>Значение, полученное в данном элементе</returns>
        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            var startProduct = GetStartProduct(@object);

            return this.GetLinkedObjectValue(index, settings, startProduct);
        }

        private static ProductsClassifierReferenceObject GetStartProduct(ReferenceObject @object)
        {
            // Objects that are not interval records have no start product, so they yield null and
            // satisfy IsNull.
            if (!(@object is IntervalReferenceObject interval))
            {
                return null;
            }

            Guid startProductGuid = interval[IntervalReferenceObject.FieldKeys.StartProductGuid].GetGuid();

            // There is no null check on ProductsClassifier here; Create only builds this item when
            // the classifier exists.
            return interval.Reference.Connection.References.ProductsClassifier.Find(startProductGuid);
        }

        /// <summary>
        /// Возвращает список всех доступных операторов сравнения, которые можно применить к текущему параметру.
        /// </summary>
        /// <returns>Список всех доступных операторов сравнения, которые можно применить к текущему параметру.</returns>
        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>(2)
            {
                ComparisonOperator.IsNull,
                ComparisonOperator.IsNotNull
            };
        }

        /// <summary>
        /// Проверяет загрузка значения объекта к настройкам загрузки, заданным в путях к объектам, по определенному индексу <paramref name = "index" /> и/или его вхождению: ссылке на объект <paramref name = "link" />, "родители" которого рассматриваются.
        /// </summary>
        /// <param name = "index">Индекс элемента пути к объекту</param>
        /// <param name = "object">Объект, который рассматривается</param>
        /// <param name = "link">Ссылка на объект, определенная в параметре "Иерархическая связь", у которой рассматриваются "родители"</param>
        /// <returns>Решение, загружено ли значение</returns>
        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            // The value is never reported as loaded.
            return false;
        }

        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            var startProduct = GetStartProduct(@object);

            // When more steps follow, matching is handed to the next step with the start product
            // as its object. Link and instance are passed as null because the start product is
            // resolved from a field, not reached through a hierarchy link. A null start product is
            // passed on as is.
            if (Path.Count > index + 1)
            {
                if (Path[index + 1].Match(index + 1, startProduct, null, null, @operator, value))
                {
                    return true;
                }
            }
            else if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
            {
                return @operator.Compare(startProduct, value);
            }            

            return false;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // Throws InvalidOperationException naming the item type when the parent has no
            // start-product child.
            return parent.FindChildItem<StartProductPathItem>(PathItemType.StartProduct) ?? throw new InvalidOperationException(PathItemType.StartProduct.EnumToString());
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode gives the localized display text; every other mode writes the fixed Id,
            // which does not depend on language.
            return mode == ObjectSerializationMode.Name ? Name : Id;
        }

        internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            return loadSettings.AddStartProductRelation();
        }
    }
}
