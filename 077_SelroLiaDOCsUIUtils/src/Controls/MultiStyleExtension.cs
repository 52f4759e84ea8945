/*
 * Builds a Style in XAML by merging two existing styles, first the one keyed by ControlType and
 * then the one keyed by the constructor's resource key, each resolved as a static resource.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MultiStyleExtension : MarkupExtension
    {
        private readonly string _resourceKey;

        public MultiStyleExtension(string resourceKey)
        {
            this._resourceKey = resourceKey ?? throw new ArgumentNullException("resourceKey");
        }

        public Type ControlType { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var resultStyle = new Style();

            foreach (var resource in new object[] {ControlType, _resourceKey})
            {
                var style = new StaticResourceExtension(resource).ProvideValue(serviceProvider) as Style;
                // A key that resolves to nothing or to a non-Style object fails at once instead of
                // yielding a partial style.
                if (style == null) throw new InvalidOperationException("Could not find style with resource key " + resource + ".");
                resultStyle.Merge(style);
            }

            return resultStyle;
        }
    }
    internal static class StyleExt
    {
	    public static void Merge(this Style style1, Style style2)
        {
            if (style1 == null) throw new ArgumentNullException("style1");
            if (style2 == null) throw new ArgumentNullException("style2");

            // TargetType moves only toward a derived type, so merging a Button style into a
            // Control style leaves TargetType as Button.
            if (style1.TargetType.IsAssignableFrom(style2.TargetType)) style1.TargetType = style2.TargetType;
            // The BasedOn chain is merged first, so inherited setters and triggers come before
            // style2's own; resource keys present in both end up with style2's value.
            if (style2.BasedOn != null) style1.Merge(style2.BasedOn);

            foreach (var setterBase in style2.Setters)
                style1.Setters.Add(setterBase);

            foreach (var trigger in style2.Triggers)
                style1.Triggers.Add(trigger);

            foreach (var key in style2.Resources.Keys)
                style1.Resources[key] = style2.Resources[key];
        }
    }
}
