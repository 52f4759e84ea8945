/*
 * Builds a template description of a method from reflection. The return type, the generic
 * arguments and the parameters are each turned into a TypeTemplateInfo tree, and
 * ValueTupleAnalyzer then flattens the value tuples in that tree. After that, tuple element names
 * read from TupleElementNamesAttribute are attached to the tuples in the return type and in each
 * parameter type. Naming runs after flattening, so names are counted against the flattened tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
   internal static class MethodAnalyzer
    {
        public static ExtensionMethodTemplateInfo Convert(MethodInfo info)
        {
            var returnType = Convert(info.ReturnType);
            var generics = info.GetGenericArguments().Select(x => Convert(x)).ToArray();
            var parameters = info.GetParameters().Select((x, i) => Convert(x, i == 0)).ToArray();
            return SetValueTupleNames(new ExtensionMethodTemplateInfo(info.Name, returnType, parameters, generics, generics, info));
        }

        private static ExtensionMethodTemplateInfo SetValueTupleNames(ExtensionMethodTemplateInfo method)
        {
            // The names are stored on the return parameter; without the attribute, the return type
            // is left as it is.
            var returnTypeNames = method.MethodInfo.ReturnParameter?.GetCustomAttribute<TupleElementNamesAttribute>()?.TransformNames;
            if (returnTypeNames != null)
            {
                var returnType = method.ReturnType;
                returnType = SetValueTupleNames(returnType, returnTypeNames.ToArray());
                method = method.SetReturnType(returnType);
            }

            // Each parameter carries its own attribute, so each one is named separately.
            var parameters = method.Parameters.Select(SetValueTupleNames).ToArray();
            method = method.SetParameters(parameters);
            return method;
        }

        private static ExtensionMethodTemplateParameterInfo SetValueTupleNames(ExtensionMethodTemplateParameterInfo parameter)
        {
            var typeNames = parameter.ParameterInfo.GetCustomAttribute<TupleElementNamesAttribute>()?.TransformNames;
            if (typeNames != null)
            {
                var type = parameter.Type;
                type = SetValueTupleNames(type, typeNames.ToArray());
                parameter = parameter.SetType(type);
            }

            return parameter;
        }

        /// <summary>
        /// Shares the flat name list out over the tuples inside source. A first breadth-first pass
        /// finds, for each nested tuple, which element slot of its nearest enclosing tuple leads to
        /// it. A second breadth-first pass from the outermost tuples hands out names in order, and
        /// each tuple takes as many names as it has elements. For (int a, (int b, int c) d) with
        /// names a, d, b, c, the outer tuple gets a, d and the inner one gets b, c.
        /// </summary>
        private static TypeTemplateInfo SetValueTupleNames(TypeTemplateInfo source, string[] names)
        {
            var valueTuples = new List<TypeTemplateInfo>();
            var dict = new Dictionary<TypeTemplateInfo, TypeTemplateInfo[]>();
            var queueHierarhy = new Queue<(TypeTemplateInfo type, TypeTemplateInfo[] parent)>();
            queueHierarhy.Enqueue((source, Array.Empty<TypeTemplateInfo>()));

            while (queueHierarhy.Count > 0)
            {
                var subitem = queueHierarhy.Dequeue();
                var childrenPath = subitem.parent.Concat(subitem.type).ToArray();
                subitem.type.CompositeSubtypes?.ForEach(x =>
                {
                    queueHierarhy.Enqueue((x, childrenPath));
                });

                if (!subitem.type.IsValueTuple)
                    continue;

                // The path runs from the root downward, so LastOrDefault finds the nearest
                // enclosing tuple; a tuple with none is an outermost one.
                var parent = subitem.parent.LastOrDefault(x => x.IsValueTuple);
                if (parent == null)
                {
                    valueTuples.Add(subitem.type);
                    continue;
                }

                var childIndex = Array.IndexOf(subitem.parent, parent);
                // The node just below the enclosing tuple on the path gives the element slot that
                // holds this tuple; when the tuple is itself a direct element, that node is the
                // tuple.
                var child = subitem.parent.Skip(childIndex + 1).FirstOrDefault() ?? subitem.type;
                var childValueIndex = Array.IndexOf(parent.CompositeSubtypes, child);
                // Slots are sized to the parent's element count, so nested tuples end up ordered
                // by element position rather than by discovery order.
                dict.GetOrAdd(parent, () => new TypeTemplateInfo[parent.CompositeSubtypes.Length])[childValueIndex] = subitem.type;
            }

            foreach (var item in dict.Keys.ToArray())
                dict[item] = dict[item].SkipNulls().ToArray();

            // Every tuple gets an entry, empty for tuples with no nested tuples, so the lookup in
            // the second pass always finds one.
            foreach (var item in valueTuples.Concat(dict.Values.SelectMany(x => x)).ToArray())
            {
                if (!dict.ContainsKey(item))
                    dict.Add(item, Array.Empty<TypeTemplateInfo>());
            }

            var bufatToValue = new List<string>();
            var currentIndex = 0;

            var matchs = new Dictionary<TypeTemplateInfo, string[]>();
            var queue = new Queue<TypeTemplateInfo>();
            valueTuples.ForEach(x => queue.Enqueue(x));

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                dict[item].ForEach(x => queue.Enqueue(x));

                if (!item.IsValueTuple)
                    continue;

                for (var i = 0; i < item.CompositeSubtypes.Length; i++)
                {
                    // When names run out, later tuples get shorter or empty name arrays instead of
                    // failing.
                    if (currentIndex >= names.Length)
                        break;

                    bufatToValue.Add(names[currentIndex]);
                    ++currentIndex;
                }

                matchs.Add(item, bufatToValue.ToArray());
                bufatToValue.Clear();
            }

            return source.SetTupleElementNamesRecursive(matchs);
        }

        private static ExtensionMethodTemplateParameterInfo Convert(ParameterInfo info, bool isFirst)
        {
            var type = Convert(info.ParameterType);
            // DefaultValue is read only when HasDefaultValue is set; otherwise it is null.
            return new ExtensionMethodTemplateParameterInfo(info.Name, type, isFirst, info.HasDefaultValue ? info.DefaultValue : null, info.HasDefaultValue, info, ParameterCastType.None);
        }

        /// <summary>
        /// Merging happens once, on the whole tree; ConvertImpl never merges, and MergeValueTuples
        /// does its own recursion.
        /// </summary>
        private static TypeTemplateInfo Convert(Type type) => ValueTupleAnalyzer.MergeValueTuples(ConvertImpl(type));

        private static TypeTemplateInfo ConvertImpl(Type type)
        {
            // This check comes first, so a type parameter such as T keeps its name and has no
            // subtypes.
            if (type.IsGenericParameter)
                return new TypeTemplateInfo(TypeTemplateInfo.TypeKind.GenericArgument, type, type.Name, null, false, null);

            // The open definition is stored, so List<int> becomes List<> with a Simple int
            // subtype; arguments are converted recursively.
            if (type.IsConstructedGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                return new TypeTemplateInfo(TypeTemplateInfo.TypeKind.Composite, definition, null, type.GenericTypeArguments.Select((argumentType, i) => ConvertImpl(argumentType)).ToArray(), false, null);
            }

            if (type.IsArray)
                return new TypeTemplateInfo(TypeTemplateInfo.TypeKind.Array, typeof(Array), null, type.GetElementType().AsEnumerable().Select((elementType, i) => ConvertImpl(elementType)).ToArray(), false, null);

            return new TypeTemplateInfo(TypeTemplateInfo.TypeKind.Simple, type, null, null, false, null);
        }
    }
}
