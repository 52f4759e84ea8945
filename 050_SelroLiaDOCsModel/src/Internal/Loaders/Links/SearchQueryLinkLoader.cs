/*
 * Loads the objects of a link whose result is limited by a predefined search query. The Filter
 * getter asks GetSearchQueryLinkFilter for the link's own condition and joins it with the loader's
 * base filter when both exist. GetSearchQueryLinkFilter takes the query either from the link or
 * from a serialized filter string read on the master object. It checks that the query matches the
 * link's slave group, then resolves macros in a context chosen from what the loader has: the
 * master object, the hierarchy link or the link group.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Resources.Strings.Models;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using LogicalOperator = SelroLia.DOCs.Data.Search.LogicalOperator;
using TermGroup = SelroLia.DOCs.Data.Search.TermGroup;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;
using TermGroupItemType = SelroLia.DOCs.Data.Search.TermGroupItemType;

namespace SelroLia.DOCs.Model.Internal.Loaders.Links
{
    /// <summary>
    /// Лоадер для ссылки с предопределенным условием выбора результирующей выборки.
    /// </summary>
    internal sealed class SearchQueryLinkLoader : ObjectLoader
    {
        public SearchQueryLinkLoader(ReferenceObject @object, LoadSettingsFilter filter, bool shiftOffset = true)
            : base(@object, filter, shiftOffset)
        {
        }

        /// <summary>
        /// The filter is rebuilt on every read, so a change to the master object's value at
        /// PathToFilter shows up on the next load.
        /// </summary>
        public override LoadSettingsFilter Filter
        {
            get
            {
                // Дополнительное условие отбора объектов обратной ссылки
                LoadSettingsFilter backwardFilter = GetSearchQueryLinkFilter();
                // Условие выбора объекта модели
                LoadSettingsFilter objectFilter = base.Filter;

                // The getter returns null only when neither the base filter nor the link condition
                // exists.
                if (objectFilter is not null)
                {
                    if (backwardFilter is null)
                    {
                        return objectFilter;
                    }

                    // Совмещаем условие объекта и обратной ссылки
                    TermGroup termGroup = objectFilter.Terms;
                    // The combined group takes its search rules from the object filter, while the
                    // link condition keeps its own rules inside its nested group.
                    var searchRules = termGroup.SearchRules;
                    // For example, an object filter T and a link condition B become one group (B
                    // AND T), so only objects that satisfy both are loaded.
                    return new LoadSettingsFilter
                    {
                        Terms = new TermGroup(TermGroupItemType.Default)
                        {
                            Items = new List<TermGroupItem>(2) { backwardFilter.Terms, termGroup },
                            Operator = LogicalOperator.AND,
                            SearchRules = searchRules
                        }
                    };
                }

                // Только условие обратной ссылки
                return backwardFilter;
            }
        }

        /// <summary>
        /// Метод возвращает условие выбора для обратной ссылки по объекту-источнику и условиям ссылки или возвращает null, если условие отсутствует.
        /// </summary>
        private LoadSettingsFilter GetSearchQueryLinkFilter()
        {
            // Links that are not SearchQueryLink add no condition.
            var backwardLink = Object.Reference.LinkInfo as SearchQueryLink;
            if (backwardLink is null)
            {
                return null;
            }

            Filter queryFilter = backwardLink.Filter;
            // A non-empty string found at PathToFilter replaces the link's own filter. A missing
            // master object, a missing value or an empty string keeps the link's filter.
            if (backwardLink.PathToFilter is not null)
            {
                var textValue = Object.MasterObject?.GetObjectValue(backwardLink.PathToFilter, Object.MasterHierarchyLink)?.GetValue<string>();
                if (!String.IsNullOrEmpty(textValue))
                {
                    queryFilter = SelroLia.DOCs.Model.Search.Filter.Deserialize(textValue, Object.Reference.Connection);
                    // The deserialized filter must search the same reference as the link's slave
                    // group; otherwise an InvalidOperationException is thrown.
                    if (queryFilter.MainReference != backwardLink.LinkGroup.SlaveGroup.ReferenceInfo)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            // The result is null when the link has no filter and the path gave no text.
            if (queryFilter is null)
            {
                return null;
            }

            ParameterGroup slaveGroup = backwardLink.LinkGroup.SlaveGroup;
            // The filter's master group must be the link's slave group, even when the filter comes
            // from the link itself.
            if (queryFilter.MasterGroup != slaveGroup)
            {
                throw new InvalidOperationException(string.Format(Messages.UnexpectedFilterMasterGroupError, slaveGroup));
            }

            // The macro context comes from the first of these that is set: the master object, then
            // the hierarchy link, then the link group.
            MacroContext macroContext;
            if (Object.MasterObject is not null)
            {
                // Ведущий объект задан
                macroContext = new MacroContext(Object.MasterObject);
            }
            else if (Object.MasterHierarchyLink is not null)
            {
                // Ведущий объект отсутствует, но задан объект иерархической связи
                macroContext = new MacroContext(Object.MasterHierarchyLink);
            }
            else
            {
                // Ведущий объект отсутствует, объект иерархической связи тоже отсутствует
                macroContext = new MacroContext(backwardLink.LinkGroup);
            }

            return queryFilter.ToLoadSettingsFilter(macroContext);
        }
    }
}
