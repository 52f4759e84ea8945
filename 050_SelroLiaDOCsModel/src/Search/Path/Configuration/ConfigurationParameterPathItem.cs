/*
 * Represents one configuration parameter as a leaf item of a search path under a configuration
 * group, and converts term values for it between objects and strings. Serialize writes the
 * parameter itself, while SerializeTermValue and ParseTermValue turn values into Guid or display
 * text and back, choosing a target type per parameter. Parsing looks objects up in references
 * reached through the connection of the grandparent group item, so lookups only succeed when a
 * GroupPathItem sits two levels up. Equality and hashing depend only on the parameter, and
 * matching and value validation accept everything.
 */
namespace SelroLia.DOCs.Model.Search.Path.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Nomenclature;
    using SelroLia.DOCs.Model.References.ObjectsInstances;
    using SelroLia.DOCs.Model.References.Search;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.References.Nomenclature.Categories;
    using SelroLia.DOCs.References.StructureTypes;
    using SelroLia.DOCs.Model.Configuration;

    /// <summary>
    /// Элемент пути узла конфигурации со значениями следующих типов:
    /// изделие, дата, контекст проектирования, состав, критериальный поиск, классификатор документа
    /// </summary>
    public sealed class ConfigurationParameterPathItem : PathItem
    {
        #region Конструкторы

        /// <param name="parameter">Параметры конфигурации, на основе значения которого строится путь</param>
        /// <param name="parent">Родительский элемент</param>
        /// <exception cref="ArgumentNullException">parent == null.</exception>
        internal ConfigurationParameterPathItem(ConfigurationGroupPathItem parent, ConfigurationParameter parameter)
            : base(parent)
        {
            // A null parent raises ArgumentNullException; the parameter itself is not checked.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this.Parameter = parameter;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// The display name comes from the parameter's GetName extension and is what Name-mode
        /// serialization writes.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.Parameter.GetName();
            }
        }

        public override PathItemType Type
        {
            get
            {
                return PathItemType.ConfigurationParameter;
            }
        }

        /// <summary>
        /// Параметры конфигурации
        /// </summary>
        public ConfigurationParameter Parameter { get; }

        #endregion

        #region Методы

        /// <summary>
        /// A configuration parameter has no child path items, so the path ends here.
        /// </summary>
        protected override List<PathItem> GetItems()
        {
            return new List<PathItem>();
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Any mode other than Name writes the parameter's enum text; Name mode writes the
            // display name.
            return mode != ObjectSerializationMode.Name ? this.Parameter.EnumToString() : this.Name;
        }

        /// <summary>
        /// Получает список операторов сравнения, которые подходят элементу пути
        /// </summary>
        /// <returns>Список операторов</returns>
        protected override List<ComparisonOperator> GetOperators()
        {
            // Terms and Categories values may be lists of objects, so they also allow IsOneOf;
            // every other parameter compares only with Equal.
            switch (this.Parameter)
            {
                case ConfigurationParameter.Terms:
                case ConfigurationParameter.Categories:
                    return new List<ComparisonOperator> { ComparisonOperator.Equal, ComparisonOperator.IsOneOf };

                default:
                    return new List<ComparisonOperator> { ComparisonOperator.Equal };
            }
        }

        protected override PathItem Clone(PathItem parent)
        {
            // The cast requires the new parent to be a ConfigurationGroupPathItem, so any other
            // type throws InvalidCastException, while a null parent passes the cast and is
            // rejected by the constructor.
            ConfigurationParameterPathItem clonedItem = new ConfigurationParameterPathItem((ConfigurationGroupPathItem)parent, this.Parameter);
            CopyTo(clonedItem);

            return clonedItem;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // The child is located by its Parameter, so copies match across parents whenever the
            // parameter is the same; if none is found, the InvalidOperationException carries the
            // parameter's enum text.
            return parent.FindChildItem<ConfigurationParameterPathItem>(this.Parameter, items => items.FirstOrDefault(i => i.Parameter == this.Parameter)) ??
                throw new InvalidOperationException(this.Parameter.EnumToString());
        }

        internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            // Any value is accepted; for the handled parameters a value of an unexpected type is
            // not reported here and later serializes to null.
            return true;
        }

        internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            // A null value serializes to null for every parameter, before the
            // unsupported-parameter check is reached.
            if (value == null)
            {
                return null;
            }

            switch (this.Parameter)
            {
                case ConfigurationParameter.Product:
                    return SerializeTermROValue<ProductsClassifierReferenceObject>(value, mode);

                case ConfigurationParameter.Date:
                    // A value that is not a DateTime yields null; otherwise DateTime.ToString uses
                    // the current culture's format, the same one DateTime.TryParse reads in
                    // ParseTermValue.
                    return (value is DateTime dateTime ? dateTime : (DateTime?)null)?.ToString();

                case ConfigurationParameter.DesignContext:
                    return SerializeTermROValue<DesignContextObject>(value, mode);

                case ConfigurationParameter.Structures:
                    return SerializeTermROValue<StructureTypesReferenceObject>(value, mode);

                case ConfigurationParameter.Terms:
                    return SerializeTermROListValue<ReferenceFilterObject>(value, mode);

                case ConfigurationParameter.Categories:
                    return SerializeTermROListValue<CategoriesReferenceObject>(value, mode);

                // Unlike ParseTermValue, which returns null for an unhandled parameter,
                // serializing one throws NotSupportedException.
                default:
                    throw new NotSupportedException(this.Parameter.EnumToString());
            }
        }

        private static string SerializeTermValue(ReferenceObject value, ObjectSerializationMode mode)
        {
            // Non-Name modes write the object's Guid, which Find tries first when parsing; Name
            // mode writes its ToString text.
            return mode != ObjectSerializationMode.Name ? value.Guid.ToString() : value.ToString();
        }

        private static string SerializeTermROValue<TReferenceObject>(object value, ObjectSerializationMode mode)
            where TReferenceObject : ReferenceObject
        {
            // A value of another type gives null rather than an exception.
            return !(value is TReferenceObject obj) ? null : SerializeTermValue(obj, mode);
        }

        /// <summary>
        /// FindList returns either one object or a list, so both shapes are accepted here; a list
        /// is written as its items joined by a comma and a space. Example: two objects in Guid mode
        /// give "g1, g2", which FindList splits back into two Guids.
        /// </summary>
        private static string SerializeTermROListValue<TReferenceObject>(object value, ObjectSerializationMode mode)
            where TReferenceObject : ReferenceObject
        {
            if (value is TReferenceObject referenceObject)
            {
                return SerializeTermValue(referenceObject, mode);
            }

            // Any value that is neither one object nor a sequence of the expected type gives null.
            return !(value is IEnumerable<TReferenceObject> referenceObjectList) ?
                null :
                string.Join(", ", referenceObjectList.Select(obj => SerializeTermValue(obj, mode)));
        }

        internal override object ParseTermValue(string value)
        {
            // The target reference depends on the parameter: products classifier, design contexts,
            // structure types and search queries are found through SystemParameterGroups,
            // categories through CategoriesReference, and unhandled parameters give null.
            switch (this.Parameter)
            {
                case ConfigurationParameter.Product:
                    return this.Find(SystemParameterGroups.ProductsClassifier, value);

                case ConfigurationParameter.Date:
                    // Null, or text that DateTime.TryParse rejects, yields null rather than an
                    // exception; the cast to object gives both branches of the conditional one
                    // type.
                    return value != null && DateTime.TryParse(value, out var date) ?
                        date :
                        (object)null;

                case ConfigurationParameter.DesignContext:
                    return this.Find(SystemParameterGroups.DesignContexts, value);

                case ConfigurationParameter.Structures:
                    return this.Find(SystemParameterGroups.StructureTypes, value);

                case ConfigurationParameter.Terms:
                    return this.FindList<ReferenceFilterObject>(SystemParameterGroups.SearchQueries, value);

                case ConfigurationParameter.Categories:
                    return this.FindList<CategoriesReferenceObject>(CategoriesReference.ReferenceId, value);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The connection is taken from the grandparent item, which must be a GroupPathItem;
        /// otherwise, or when the catalog has no reference with that Guid, null is returned and
        /// lookups find nothing.
        /// </summary>
        private SelroLia.DOCs.Model.References.Reference GetReference(Guid referenceGuid)
        {
            return this.Parent.Parent is GroupPathItem group ?
                group.Group.Connection.ReferenceCatalog.Find(referenceGuid)?.CreateReference() :
                (SelroLia.DOCs.Model.References.Reference)null;
        }

        private ReferenceObject Find(Guid referenceGuid, string value)
        {
            // Null or empty text finds nothing without touching the reference catalog.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            SelroLia.DOCs.Model.References.Reference reference = this.GetReference(referenceGuid);
            if (reference == null)
            {
                return null;
            }

            // Text that parses as a Guid is looked up by Guid; anything else goes to the string
            // overload of Find.
            if (Guid.TryParse(value, out Guid guid))
            {
                return reference.Find(guid);
            }

            return reference.Find(value);
        }

        private object FindList<TReferenceObject>(Guid referenceGuid, string value)
            where TReferenceObject : ReferenceObject
        {
            // Parts are trimmed because SerializeTermROListValue joins items with a comma and a
            // space.
            string[] parts = value?.Split(',').Select(part => part.Trim()).ToArray();
            // Only text of two or more parts that all parse as Guids is treated as a list; a
            // single Guid, null text or any non-Guid part falls back to one Find on the whole
            // string, which gives a single object or null. Example: "g1" returns one object, "g1,
            // g2" a list.
            if (parts == null || parts.Length < 2 || !parts.All(part => Guid.TryParse(part, out _)))
            {
                return this.Find(referenceGuid, value);
            }

            // Parts whose object is not found or is not a TReferenceObject are dropped by OfType,
            // so the list can be shorter than the input or even empty.
            return parts.Select(part => this.Find(referenceGuid, part)).OfType<TReferenceObject>().ToList();
        }

        protected override bool EqualsCore(PathItem obj)
        {
            // Equality rests on the parameter alone, so two items for the same parameter are equal
            // whatever their parents; the hash code uses the same field to stay consistent with
            // it.
            return obj is ConfigurationParameterPathItem item && item.Parameter == this.Parameter;
        }

        protected override int GetHashCodeCore()
        {
            return this.Parameter.GetHashCode();
        }

        /// <summary>
        /// Every object passes whatever the operator and value, so this item never narrows a match
        /// by itself.
        /// </summary>
        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance,
            ComparisonOperator @operator, object value)
        {
            // Конфигурационный параметр не относится к существующим объектам
            // Проверка его значения будет производится на уровне конкретного запроса в Core
            return true;
        }

        #endregion
    }
}
