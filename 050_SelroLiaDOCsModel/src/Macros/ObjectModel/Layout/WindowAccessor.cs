/*
 * Wraps a window for macros as a remotable proxy, with English and Russian names for the same
 * operations. Reload and item lookup forward to the wrapped window. A found layout item is wrapped
 * in the English or Russian layout item type, matching the method that was called, and a missing
 * item yields null rather than an empty wrapper.
 */
using System;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
    public abstract class WindowAccessor : MarshalByRefObject, IProxyValue
    {
        internal IWindow _sourceObject;

        protected WindowAccessor(IWindow source, MacroContext context)
        {
            _sourceObject = source;

            Context = context;
            // Registration with the context happens in the constructor; a null context throws
            // here.
            Context.Register(this);
        }

        public override string ToString() => _sourceObject != null ? _sourceObject.Name : string.Empty;

        [Info(Language.EN, "Name")]
        public string Name => _sourceObject.Name;

        [Info(Language.EN, "Reload")]
        public void Reload()
        {
            _sourceObject.Reload();
        }

        [Info(Language.EN, "ReloadItem")]
        public void ReloadItem(string name)
        {
            _sourceObject.ReloadItem(name);
        }

        [Info(Language.EN, "Find layout item")]
        public LayoutItemObj FindItem(string name)
        {
            var layoutItem = _sourceObject.FindItem(name);
            // Null when the window has no item of that name; otherwise a wrapper bound to this
            // accessor's context.
            return layoutItem == null ? null : LayoutItemObj.CreateInstance(layoutItem, Context);
        }

        [Info(Language.RU, "Наименование", Key = "Name")]
        public string Наименование => Name;

        /// <summary>
        /// Calls the window directly, with the same effect as Reload.
        /// </summary>
        [Info(Language.RU, "Обновить", Key = "Reload")]
        public void Обновить() => _sourceObject.Reload();

        [Info(Language.RU, "ОбновитьЭлементУправления", Key = "ReloadItem")]
        public void ОбновитьЭлементУправления(string наименование)
        {
            _sourceObject.ReloadItem(наименование);
        }

        [Info(Language.RU, "Найти элемент управления", Key = "FindItem")]
        public ЭлементУправления НайтиЭлементУправления(string name)
        {
            var layoutItem = _sourceObject.FindItem(name);
            return layoutItem == null ? null : ЭлементУправления.CreateInstance(layoutItem, Context);
        }

        object IProxyValue.GetRealValue() => _sourceObject;

        protected internal MacroContext Context { get; private set; }

        /// <summary>
        /// Null lease, as for layout items, so the proxy does not expire while referenced.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
