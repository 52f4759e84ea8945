/*
 * Exposes a layout item to macros through a remotable wrapper that offers each operation twice:
 * under English names, and under Russian names that delegate to the English ones. Capabilities are
 * found at call time by casting the wrapped item to filter, view or reference-group interfaces.
 * When the item lacks a capability, the filter or view calls that need it quietly do nothing.
 * Filter overloads funnel into private ApplyFilterBase variants: identifiers are looked up as
 * stored search queries, strings are tried first as an identifier and then as filter text, and
 * search terms are turned into a filter against the item's reference. View calls go through
 * ApplyViewBase, which picks a view by a predicate.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
    public abstract class LayoutItemAccessor : MarshalByRefObject, IProxyValue
    {
        /// <summary>
        /// The wrapped item; members read it, and GetRealValue hands it out unwrapped.
        /// </summary>
        internal ILayoutItem _sourceObject;

        /// <summary>
        /// Registers the new wrapper with the macro context at once, so Context must be non-null
        /// when a subclass calls this constructor.
        /// </summary>
        protected LayoutItemAccessor(ILayoutItem source, MacroContext context)
        {
            _sourceObject = source;

            Context = context;
            Context.Register(this);
        }

        /// <summary>
        /// Tolerates a missing source by returning an empty string.
        /// </summary>
        public override string ToString() => _sourceObject != null ? _sourceObject.Name : string.Empty;

        [Info(Language.EN, "Name")]
        public string Name => _sourceObject.Name;

        [Info(Language.EN, "Selected objects")]
        public RefObjList SelectedObjects => RefObjList.CreateInstance(Context.GetSelectedObjects(_sourceObject), Context);

        [Info(Language.EN, "Selected hierarchy links")]
        public HierarchyLinkList SelectedHierarchyLinks => HierarchyLinkList.CreateInstance(Context.GetSelectedHierarchyLinks(_sourceObject), Context);

        [Info(Language.EN, "Is support filter")]
        public bool IsSupportFilter => GetLayoutItemWithFilter() != null;

        [Info(Language.EN, "Is support view")]
        public bool IsSupportView => GetLayoutItemWithView() != null;

        [Info(Language.EN, "Apply filter (Guid)")]
        public void ApplyFilter(Guid searchQuery)
        {
            ApplyFilterBase(searchQuery);
        }

        [Info(Language.EN, "Apply filter (RefObj)")]
        public void ApplyFilter(RefObj searchQuery)
        {
            ApplyFilterBase((Model.References.ReferenceObject)searchQuery);
        }

        [Info(Language.EN, "Apply filter (string)")]
        public void ApplyFilter(string filter)
        {
            // A string that parses as a Guid is treated as a stored search query identifier, never
            // as filter text.
            if (Guid.TryParse(filter, out var query))
            {
                ApplyFilter(query);
            }
            else
            {
                var parameterGroup = GetLayoutReferenceGroup();
                // Otherwise the text is parsed against the item's reference group; if the item has
                // no group or the text does not parse, the call has no effect.
                if (parameterGroup != null && Filter.TryParse(filter, parameterGroup, out var result))
                {
                    ApplyFilterBase(result);
                }
            }
        }

        [Info(Language.EN, "Apply filter (SearchTerm)")]
        public void ApplyFilter(SearchTerm searchTerm)
        {
            var referenceInfo = GetLayoutReferenceInfo();
            if (referenceInfo != null)
            {
                // A null term, missing reference info or a failed conversion leaves the current
                // filter unchanged.
                var filter = searchTerm?.ToFilter(referenceInfo);
                if (filter != null)
                {
                    ApplyFilterBase(filter);
                }
            }
        }

        [Info(Language.EN, "Apply filter (SearchTerms)")]
        public void ApplyFilter(SearchTerms searchTerms)
        {
            ApplyFilterBase(searchTerms);
        }

        [Info(Language.EN, "Apply filter (string, object)")]
        public void ApplyFilter(string parameter, object value)
        {
            // Shorthand for an equality condition: for example, ("Name", "A1") becomes the term
            // Name = A1.
            ApplyFilter(new SearchTerm(parameter, "=", value));
        }

        [Info(Language.EN, "Enable filter")]
        public void EnableFilter()
        {
            // Does nothing when the item cannot be filtered.
            GetLayoutItemWithFilter()?.SetFilterIsActive(true);
        }

        [Info(Language.EN, "Disable filter")]
        public void DisableFilter()
        {
            GetLayoutItemWithFilter()?.SetFilterIsActive(false);
        }

        [Info(Language.EN, "Apply view ((string, Guid))")]
        public void ApplyView((string Name, Guid Id) view)
        {
            // Both name and identifier must match, whereas the name-only and identifier-only
            // overloads below each check one field.
            ApplyViewBase(v => v.Id == view.Id && v.Name == view.Name);
        }

        [Info(Language.EN, "Apply view (string)")]
        public void ApplyView(string view)
        {
            ApplyViewBase(v => v.Name == view);
        }

        [Info(Language.EN, "Apply view (Guid)")]
        public void ApplyView(Guid view)
        {
            ApplyViewBase(v => v.Id == view);
        }

        [Info(Language.EN, "Get views")]
        public (string Name, Guid Id)[] GetViews()
        {
            // Returns an empty array, not null, when the item has no views.
            return GetLayoutItemWithView()?.GetViews().Select(v => (v.Name, v.Id)).ToArray()
                   ?? Array.Empty<(string Name, Guid Id)>();
        }

        [Info(Language.EN, "Get current view")]
        public (string Name, Guid Id)? GetCurrentView()
        {
            var view = GetLayoutItemWithView()?.GetCurrentView();
            // Null both when the item has no views and when it has no current view.
            return view == null ? ((string Name, Guid Id)?)null : (view.Name, view.Id);
        }

        [Info(Language.EN, "Reload")]
        public void Reload()
        {
            _sourceObject.Reload();
        }

        /// <summary>
        /// From here on, each Russian-named member carries a Key equal to the English member it
        /// mirrors, and only delegates to the English logic.
        /// </summary>
        [Info(Language.RU, "Наименование", Key = "Name")]
        public string Наименование => Name;

        [Info(Language.RU, "ВыбранныеОбъекты", Key = "SelectedObjects")]
        public Объекты ВыбранныеОбъекты => Объекты.CreateInstance(Context.GetSelectedObjects(_sourceObject), Context);

        [Info(Language.RU, "ВыбранныеПодключения", Key = "SelectedHierarchyLinks")]
        public Подключения ВыбранныеПодключения => Подключения.CreateInstance(Context.GetSelectedHierarchyLinks(_sourceObject), Context);

        [Info(Language.RU, "Поддерживает фильтрацию", Key = "IsSupportFilter")]
        public bool ПоддерживаетФильтрацию => IsSupportFilter;

        [Info(Language.RU, "Поддерживает виды", Key = "IsSupportView")]
        public bool ПоддерживаетВиды => IsSupportView;

        [Info(Language.RU, "Установить текущий фильтр (объект)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(Объект объектФильтр)
        {
            ApplyFilterBase((Model.References.ReferenceObject)объектФильтр);
        }

        [Info(Language.RU, "Установить текущий фильтр (идентификатор)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(Guid объектФильтр)
        {
            ApplyFilterBase(объектФильтр);
        }

        [Info(Language.RU, "Установить текущий фильтр (строка)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(string фильтр)
        {
            ApplyFilter(фильтр);
        }

        [Info(Language.RU, "Установить текущий фильтр (условие)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(Условие условие)
        {
            ApplyFilter(условие);
        }

        [Info(Language.RU, "Установить текущий фильтр (условия)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(Условия условия)
        {
            ApplyFilterBase(условия);
        }

        [Info(Language.RU, "Установить текущий фильтр (наименование, значение)", Key = "ApplyFilter")]
        public void УстановитьТекущийФильтр(string параметр, object значение)
        {
            ApplyFilter(new Условие(параметр, "=", значение));
        }

        [Info(Language.RU, "Включить фильтр", Key = "EnableFilter")]
        public void ВключитьФильтр()
        {
            EnableFilter();
        }

        [Info(Language.RU, "Отключить фильтр", Key = "DisableFilter")]
        public void ОтключитьФильтр()
        {
            DisableFilter();
        }

        [Info(Language.RU, "Применить вид ((наименование, идентификатор))", Key = "ApplyView")]
        public void ПрименитьВид((string Name, Guid Id) вид)
        {
            ApplyView(вид);
        }

        [Info(Language.RU, "Применить вид (наименование)", Key = "ApplyView")]
        public void ПрименитьВид(string вид)
        {
            ApplyView(вид);
        }

        [Info(Language.RU, "Применить вид (идентификатор)", Key = "ApplyView")]
        public void ПрименитьВид(Guid вид)
        {
            ApplyView(вид);
        }

        [Info(Language.RU, "Получить виды", Key = "GetViews")]
        public (string Name, Guid Id)[] ПолучитьВиды()
        {
            return GetViews();
        }

        [Info(Language.RU, "Получить текущий вид", Key = "GetCurrentView")]
        public (string Name, Guid Id)? ПолучитьТекущийВид()
        {
            return GetCurrentView();
        }

        [Info(Language.RU, "Обновить", Key = "Reload")]
        public void Обновить()
        {
            Reload();
        }

        /// <summary>
        /// Lets the macro infrastructure recover the wrapped item from the proxy.
        /// </summary>
        object IProxyValue.GetRealValue() => _sourceObject;

        protected internal MacroContext Context { get; }

        /// <summary>
        /// Returning null gives the remoting object an unlimited lease, so the proxy is not
        /// released by lease expiry while a macro still holds it.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        private ILayoutItemWithFilter GetLayoutItemWithFilter() => _sourceObject as ILayoutItemWithFilter;

        private ILayoutItemWithView GetLayoutItemWithView() => _sourceObject as ILayoutItemWithView;

        /// <summary>
        /// Null when the item exposes no reference group, which turns the text and search-term
        /// filter paths into no-ops.
        /// </summary>
        private ParameterGroup GetLayoutReferenceGroup() => (_sourceObject as ILayoutItemWithReferenceGroup)?.GetReferenceGroup();

        private ReferenceInfo GetLayoutReferenceInfo() => GetLayoutReferenceGroup()?.ReferenceInfo;

        private void ApplyFilterBase(Filter filter)
        {
            GetLayoutItemWithFilter()?.SetFilter(filter);
        }

        private void ApplyFilterBase(Guid guid)
        {
            // The lookup is skipped entirely when the item cannot take a filter.
            if (IsSupportFilter)
            {
                // If Find returns null or an object that is not a filter object, the next overload
                // ignores it.
                var referenceObject = Context.Connection.References.SearchQueries.Find(guid);
                ApplyFilterBase(referenceObject);
            }
        }

        private void ApplyFilterBase(Model.References.ReferenceObject referenceObject)
        {
            // Only filter objects are applied; any other reference object is ignored.
            if (referenceObject is ReferenceFilterObject filterObject)
            {
                GetLayoutItemWithFilter()?.SetFilter(filterObject);
            }
        }

        /// <summary>
        /// Serves both the English and Russian term collections; a null list or missing reference
        /// info leaves the filter as it is.
        /// </summary>
        private void ApplyFilterBase<T>(SearchTermList<T> searchTerms) where T : SearchTerm
        {
            var referenceInfo = GetLayoutReferenceInfo();
            if (referenceInfo != null)
            {
                var filter = searchTerms?.ToFilter(referenceInfo);
                if (filter != null)
                {
                    ApplyFilterBase(filter);
                }
            }
        }

        private void ApplyViewBase(Func<ISettingsView, bool> viewIsTargetFunc)
        {
            var layout = GetLayoutItemWithView();
            if (layout == null)
            {
                return;
            }

            var currentView = layout.GetCurrentView();
            // If the current view already matches, SetView is not called at all.
            if (currentView != null && viewIsTargetFunc.Invoke(currentView))
            {
                return;
            }

            // The first match in GetViews order wins, so with two views named "Main" the earlier
            // one is chosen; no match leaves the view unchanged.
            var targetView = layout.GetViews().FirstOrDefault(viewIsTargetFunc);
            if (targetView != null)
            {
                layout.SetView(targetView);
            }
        }
    }
}
