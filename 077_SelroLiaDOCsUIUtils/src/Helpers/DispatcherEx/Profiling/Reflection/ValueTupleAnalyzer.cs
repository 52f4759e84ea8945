/*
 * Converts between two forms of value tuples. In the nested form, tuples longer than seven
 * elements carry the remainder in the eighth Rest argument; in the flat form, all elements are
 * direct subtypes and the tuple is marked IsValueTuple. MergeValueTuples walks a tree and flattens
 * every tuple it finds, while UnMergeValueTuples rebuilds the nested chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
   internal static class ValueTupleAnalyzer
    {
        /// <summary>
        /// The three eight-argument entries share one open definition, so after Distinct the set
        /// holds ValueTuple`1 through ValueTuple`8.
        /// </summary>
        private static HashSet<TypeInfo> CreateValueTupleTypes() => new[]
        {
            typeof(ValueTuple<int>),
            typeof(ValueTuple<int, int>),
            typeof(ValueTuple<int, int, int>),
            typeof(ValueTuple<int, int, int, int>),
            typeof(ValueTuple<int, int, int, int, int>),
            typeof(ValueTuple<int, int, int, int, int, int>),
            typeof(ValueTuple<int, int, int, int, int, int, int>),
            typeof(ValueTuple<int, int, int, int, int, int, int, ValueTuple<int>>),
            typeof(ValueTuple<int, int, int, int, int, int, int, ValueTuple<int, int>>),
            typeof(ValueTuple<int, int, int, int, int, int, int, ValueTuple<int, int, int>>)
        }.Select(x => x.GetGenericTypeDefinition()).ToArray().Distinct().OfType<TypeInfo>().ToHashSet();

        /// <summary>
        /// This field must stay above _recursiveValueType, because static fields initialize in
        /// textual order and that field reads this set.
        /// </summary>
        private static readonly HashSet<TypeInfo> _valueTupleTypes = CreateValueTupleTypes();

        /// <summary>
        /// ValueTuple с максимальным кол-вом генерик параметров, последний из которых содержит вложенный ValueTuple
        /// </summary>
        private static readonly TypeInfo _recursiveValueType = _valueTupleTypes.MaxItem(x => x.GenericTypeParameters.Length);

        /// <summary>
        /// По кол-ву типов выдает конкретный ValueTuple.
        /// </summary>
        private static Type GetValueTupleByGenericParameters(Type[] pars) => _valueTupleTypes.First(x => x.GenericTypeParameters.Length == pars.Length).MakeGenericType(pars);

        /// <summary>
        /// "Разворачивает"
        /// </summary>
        public static TypeTemplateInfo UnMergeValueTuples(TypeTemplateInfo info)
        {
            // The eighth slot is kept for Rest, so a chunk holds seven elements; smaller tuples
            // and non-tuples are only walked into.
            var iterationLength = _recursiveValueType.GenericTypeParameters.Length - 1;
            if (!info.IsValueTuple || info.CompositeSubtypes.Length <= iterationLength)
                return info.SetSubTypes(info.CompositeSubtypes.Select(UnMergeValueTuples).ToArray());

            var iterations = new List<TypeTemplateInfo[]>();
            var subItterationInfos = new List<TypeTemplateInfo>();
            foreach (var item in info.CompositeSubtypes)
            {
                subItterationInfos.Add(item);
                if (subItterationInfos.Count == iterationLength)
                {
                    iterations.Add(subItterationInfos.ToArray());
                    subItterationInfos.Clear();
                }
            }

            if (subItterationInfos.Count != 0)
                iterations.Add(subItterationInfos.ToArray());

            // Building starts from the tail chunk, which becomes the innermost tuple, and each
            // earlier full chunk gets the tuple built so far as its eighth argument. For 10
            // elements, e8 to e10 form ValueTuple`3, and e1 to e7 plus that tuple form
            // ValueTuple`8.
            iterations.Reverse();
            TypeTemplateInfo lastIteratitonInfo = null;
            for (var i = 0; i < iterations.Count; i++)
            {
                var iterationInfos = iterations[i];
                // The first chunk built has nothing to wrap, so it stays a plain tuple even with
                // seven elements; for 14 elements, the tail seven form ValueTuple`7.
                if (iterationInfos.Length != iterationLength || lastIteratitonInfo == null)
                {
                    var type = GetValueTupleByGenericParameters(iterationInfos.Select(x => x.Type).ToArray());
                    lastIteratitonInfo = new TypeTemplateInfo(TypeTemplateInfo.TypeKind.Composite, type, null, iterationInfos, true, null);
                }
                else
                {
                    iterationInfos = iterationInfos.Concat(lastIteratitonInfo).ToArray();
                    var type = GetValueTupleByGenericParameters(iterationInfos.Select(x => x.Type).ToArray());
                    lastIteratitonInfo = new TypeTemplateInfo(TypeTemplateInfo.TypeKind.Composite, type, null, iterationInfos, true, null);
                }
            }

            return lastIteratitonInfo;
        }

        /// <summary>
        /// "Объединяет"
        /// </summary>
        public static TypeTemplateInfo MergeValueTuples(TypeTemplateInfo info)
        {
            // ConvertImpl stores the open definition for constructed generics, so info.Type can be
            // matched against this set.
            if (!_valueTupleTypes.Contains<Type>(info.Type))
                return info.SetSubTypes(info.CompositeSubtypes.Select(MergeValueTuples).ToArray());

            return AnalyzeValueTuple(info);
        }

        private static TypeTemplateInfo AnalyzeValueTuple(TypeTemplateInfo info)
        {
            var simpleTypes = GetRecursiveValueTupleGenericArguments(info).ToArray();
            simpleTypes = simpleTypes.Select(MergeValueTuples).ToArray();
            info = info.SetSubTypes(simpleTypes);
            info = info.SetIsValueTuple(true);
            return info;
        }

        private static IEnumerable<TypeTemplateInfo> GetRecursiveValueTupleGenericArguments(TypeTemplateInfo type)
        {
            // A tuple already marked IsValueTuple is flat, so it is returned unchanged even though
            // its Type is ValueTuple`8. This keeps a merged tree from being flattened a second
            // time.
            if (type.Type != _recursiveValueType || type.IsValueTuple)
                return type.CompositeSubtypes;

            var items = type.CompositeSubtypes;
            // For ValueTuple`8<a..g, ValueTuple`3<h,i,j>>, the Rest argument is expanded, giving
            // the ten elements a to j.
            var item = items[items.Length - 1];
            items = items.Take(items.Length - 1).ToArray();
            items = items.Concat(GetRecursiveValueTupleGenericArguments(item)).ToArray(); // Рекурсия разворачивает только последний, вложенный тип
            return items;
        }
    }
}
