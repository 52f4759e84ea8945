/*
 * Turns a sequence of objects into a DevExpress stacked spline-area series, one point per item.
 * Both public overloads share InternalCreateSplineAreaStackedSeries2D for the empty series. Each
 * reads a point's value by reflection from a named property of T and converts it to double with
 * ValuesHelper.Convert. They differ only in how the argument label is obtained: from a named
 * property or from a delegate.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpf.Charts;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    internal static class DxSeriesFactory
    {
        public static SplineAreaStackedSeries2D CreateSplineAreaStackedSeries2D<T>(string name,
            IEnumerable<object> items, string argMember, string valueMember, string legendPattern = "{A}: {VP:P0}")
        {
            SplineAreaStackedSeries2D series = InternalCreateSplineAreaStackedSeries2D(name, legendPattern);

            Type type = typeof(T);
            // GetProperty looks up public properties by exact name. A missing property throws
            // InvalidOperationException carrying that name as its message, before any item is
            // read.
            var argMemberProp = type.GetProperty(argMember);
            var valueMemberProp = type.GetProperty(valueMember);

            if (argMemberProp == null)
				throw new InvalidOperationException(argMember);
			if (valueMemberProp == null)
				throw new InvalidOperationException(valueMember);
			
            // Each object is cast to T as it is enumerated, so items must really be T instances.
            // ToString is called on the argument value, so it must not be null; the text serves as
            // both the category label and the tooltip.
            foreach (T item in items)
            {
                SeriesPoint sp = new SeriesPoint
                {
                    Argument = argMemberProp.GetValue(item).ToString(),
                    Value = ValuesHelper.Convert<double>(valueMemberProp.GetValue(item)),
                    ToolTipHint = argMemberProp.GetValue(item).ToString()
                };

                series.Points.Add(sp);
            }

            return series;
        }

        public static SplineAreaStackedSeries2D CreateSplineAreaStackedSeries2D<T>(string name,
            IEnumerable<object> items, Func<T, string> argFunc, string valueMember, string legendPattern = "{A}: {VP:P0}")
        {
            SplineAreaStackedSeries2D series = InternalCreateSplineAreaStackedSeries2D(name, legendPattern);

            Type type = typeof(T);
            var valueMemberProp = type.GetProperty(valueMember);

            // Here the label comes from argFunc instead of a property. It is called twice per
            // item, once for Argument and once for ToolTipHint.
            if (argFunc == null)
				throw new InvalidOperationException(nameof(argFunc));
			if (valueMemberProp == null)
				throw new InvalidOperationException(valueMember);

            foreach (T item in items)
            {
                SeriesPoint sp = new SeriesPoint
                {
                    Argument = argFunc(item),
                    Value = ValuesHelper.Convert<double>(valueMemberProp.GetValue(item)),
                    ToolTipHint = argFunc(item)
                };

                series.Points.Add(sp);
            }

            return series;
        }

        private static SplineAreaStackedSeries2D InternalCreateSplineAreaStackedSeries2D(string name, string legendPattern = "{A}: {VP:P0}")
        {
            // The qualitative scale treats the string arguments as categories instead of numeric
            // or date values.
            SplineAreaStackedSeries2D series = new SplineAreaStackedSeries2D
            {
                DisplayName = name,
                LegendTextPattern = legendPattern,
                ArgumentScaleType = DevExpress.Xpf.Charts.ScaleType.Qualitative
            };

            return series;
        }
    }
}
