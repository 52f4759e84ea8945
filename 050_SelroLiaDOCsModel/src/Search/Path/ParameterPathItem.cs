/*
 * A search-path leaf that stands for a single parameter. It has no children and forwards most term
 * operations to the ParameterInfo it wraps: operators, parsing, serialization, validation, server
 * values and term group items. Equality and hashing depend only on that parameter, so two items
 * for the same parameter are equal. In a search field, a system parameter is identified by its
 * negated system type and any other parameter by its Id. Client-side evaluation reads the value
 * from the hierarchy link for hierarchy-table groups and from the object otherwise, then compares
 * it using the operator; extended parameters can also match through aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Параметр в пути поиска.
    /// </summary>
    public class ParameterPathItem : PathItem
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ParameterPathItem"/>.
        /// </summary>
        /// <param name="parent">Родительский элемент в пути поиска.</param>
        /// <param name="parameter">Параметр.</param>
        internal ParameterPathItem(PathItem parent, ParameterInfo parameter)
            : base(parent)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Возвращает параметр.
        /// </summary>
        public ParameterInfo Parameter { get; }

        /// <summary>
        /// Возвращает имя элемента в пути поиска.
        /// </summary>
        public override string Name => Parameter.Name;

        /// <summary>
        /// Возвращает тип элемента в пути поиска.
        /// </summary>
        public override PathItemType Type => PathItemType.Parameter;

        /// <summary>
        /// Возвращает иконку элемента в пути поиска.
        /// </summary>
        public override IconImage Icon => Parameter.TypeIcon;

        /// <summary>
        /// Возвращает значение, показывающее, что использование значения термина из сервера должно быть пропущено в зависимости от операции сравнения.
        /// </summary>
        public override bool SkipUsingServerTermValue(ComparisonOperator comparisonOperator)
        {
            return Parameter.SkipUsingServerTermValue(comparisonOperator);
        }

        #region Методы

        /// <summary>
        /// Возвращает список подчиненных элементов текущего объекта.
        /// </summary>
        /// <returns>Список подчиненных элементов текущего объекта.</returns>
        protected override List<PathItem> GetItems()
        {
            // A parameter is a leaf of the path, so it offers no subordinate items, and a new
            // empty list is returned on each call.
            return new List<PathItem>();
        }

        /// <summary>
        /// Сериализует данный объект <see cref="ParameterPathItem"/>.
        /// </summary>
        /// <param name="mode">Режим сериализации.</param>
        /// <returns>Строковое представление объекта <see cref="ParameterPathItem"/>.</returns>
        internal override string Serialize(ObjectSerializationMode mode)
        {
            return Parameter.ToString(mode);
        }

        protected override List<ComparisonOperator> GetOperators()
        {
            return Parameter.GetComparisonOperators();
        }

        protected override PathItem Clone(PathItem parent)
        {
            ParameterPathItem item = new ParameterPathItem(parent, Parameter);
            // CopyTo carries the base item's state over to the clone, which the constructor alone
            // fills only with the parent and the parameter.
            CopyTo(item);
            return item;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            // Children of an extended-parameters node are ExtendedParameterPathItem, so the lookup
            // must use that type. In both branches a missing match throws
            // InvalidOperationException carrying the parameter name.
            if (parent is ExtendedParametersPathItem)
            {
                return parent.FindChildItem<ExtendedParameterPathItem>(Parameter, items => items.FirstOrDefault(i => i.Parameter == Parameter)) ?? throw new InvalidOperationException(Parameter.Name);
            }

            return parent.FindChildItem<ParameterPathItem>(Parameter, items => items.FirstOrDefault(i => i.Parameter == Parameter)) ?? throw new InvalidOperationException(Parameter.Name);
        }

        internal override Data.Search.TermGroupItem ToTermGroupItem(Term term, Macros.MacroContext formulaContext)
        {
            return Parameter.GetTermGroupItem(term, formulaContext);
        }

        internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            return Parameter.IsValidTermValue(value, term, throwOnError);
        }

        internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            return Parameter.SerializeValue(value, mode);
        }

        internal override object ParseTermValue(string value)
        {
            return Parameter.ParseValue(value);
        }

        internal override object GetServerTermValue(object value)
        {
            return Parameter.GetServerTermValue(value);
        }

        internal override void AddToSearchField(SearchField searchField)
        {
            // The base part of the field is filled before ParameterId is assigned here.
            base.AddToSearchField(searchField);
            if (Parameter.IsSystem)
            {
                // System parameters are encoded as the negated system type value. For example, a
                // system type with value 5 gives ParameterId -5, which keeps them apart from
                // ordinary parameters that use their own Id.
                searchField.ParameterId = -(int)Parameter.SystemType;
            }
            else
            {
                searchField.ParameterId = Parameter.Id;
            }
        }

        protected override bool EqualsCore(PathItem obj)
        {
            ParameterPathItem item = obj as ParameterPathItem;
            return item != null && item.Parameter == Parameter;
        }

        protected override int GetHashCodeCore()
        {
            // Consistent with EqualsCore, which compares nothing but Parameter.
            return Parameter.GetHashCode();
        }

        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            Parameter parameter;
            // Hierarchy-table values live on the link rather than the object, so a null link
            // yields ObjectValue.Null. Reference-link groups are looked up by Guid and other
            // groups by Id. A null object or a missing parameter also ends in ObjectValue.Null.
            if (Parameter.Group.IsHierarchyTable)
                parameter = link?.ParameterValues.GetParameter(Parameter.Id);
            else
            {
                if (Parameter.Group.IsAnyReferenceLink)
                    parameter = @object?.ParameterValues.GetParameter(Parameter.Guid);
                else parameter = @object?.ParameterValues.GetParameter(Parameter.Id);
            }

            if (parameter != null)
            {
                return new ParameterObjectValue(parameter);
            }

            return ObjectValue.Null;
        }

        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            // Reports true for any input, so this item never marks the path as unloaded.
            return true;
        }

        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            // Extended parameters take their own route, which can also try aliases.
            if (Parameter.IsExtended)
            {
                return MatchExtendedParameter(@object, @operator, value);
            }

            Parameter parameter = null;
            if (Parameter.Group.IsHierarchyTable)
            {
                // Without a link the parameter stays null, and MatchParameterValue then returns
                // false.
                if (link != null)
                {
                    parameter = link.ParameterValues.GetParameter(Parameter.Id);
                }
            }
            else if (Parameter.Group.IsAnyReferenceLink && Parameter.SystemType != SystemParameterType.NotSystem)
            {
                // System parameters of reference-link groups are found by matching SystemType, not
                // by Id.
                parameter = @object.ParameterValues.FirstOrDefault(x => x.ParameterInfo.SystemType == Parameter.SystemType);
            }
            else
            {
                parameter = @object.ParameterValues.GetParameter(Parameter.Id);
            }

            return MatchParameterValue(parameter, @operator, value);
        }

        private bool MatchExtendedParameter(ReferenceObject @object, ComparisonOperator @operator, object value)
        {
            Parameter parameter = @object.ParameterValues.GetParameter(Parameter.Id);
            if (MatchParameterValue(parameter, @operator, value))
            {
                return true;
            }

            // Only aliases whose GroupId equals the object's reference Id are kept. The cast gives
            // null for a non-extended info, and IsNullOrEmpty then ends the search.
            var aliases = (Parameter as ExtendedParameterInfo)?.Aliases?.Where(x => x.GroupId == @object.Reference.Id);
            // Virtual parameters never get the alias fallback.
            if (Parameter.IsVirtual || aliases.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var alias in aliases)
            {
                // Each alias value is looked up by its key's Guid, and the first alias that
                // matches makes the whole match true.
                parameter = @object.ParameterValues.GetParameter(alias.Key.Guid);
                if (MatchParameterValue(parameter, @operator, value))
                {
                    return true;
                }
            }

            return false;
        }
        bool MatchParameterValue(Parameter parameter, ComparisonOperator @operator, object value)
        {
            // The term value is first converted with the parameter's own ConvertTermValue so it
            // has the same form as the stored value. A missing parameter never matches.
            return parameter != null && @operator.Compare(parameter.Value, parameter.ParameterInfo.ConvertTermValue(value));
        }

        internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            // The parameter is registered before the base step so that Match and GetValue later
            // find its value loaded.
            loadSettings.Add(Parameter);

            return base.AddToLoadSettings(loadSettings);
        }

        internal override bool ContainsInLoadSettings(LoadSettings loadSettings, out LoadSettings next)
        {
            // A parameter is a leaf, so there are no nested settings to continue with; the result
            // depends only on whether Parameter is already present.
            next = null;

            return loadSettings.Contains(Parameter);
        }

        #endregion
    }
}
