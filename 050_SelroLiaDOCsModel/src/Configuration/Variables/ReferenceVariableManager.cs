/*
 * Maps a parameter type and an array flag to the reference variable class that holds such a value,
 * using a fixed table built once in the static constructor. SupportedTypes is derived from the
 * same table, so adding a row also makes its parameter type supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public static class ReferenceVariableManager
    {
        /// <summary>
        /// One row of the table: the value type, whether it is an array, and the variable class
        /// that holds it.
        /// </summary>
        public class ReferenceVariableType
        {
            public Type ParameterType { get; private set; }

            public Type VariableType { get; private set; }

            public bool IsArray { get; private set; }

            public ReferenceVariableType(Type parameterType, bool isArray, Type variableType)
            {
                ParameterType = parameterType;
                VariableType = variableType;
                IsArray = isArray;
            }
        }

        static ReferenceVariableManager()
        {
            // Each pair of type and array flag appears once, so the FirstOrDefault lookup is
            // unambiguous whatever the row order.
            ReferenceVariableTypeCollection = new List<ReferenceVariableType>
            {
                new ReferenceVariableType(typeof(ClassObject), false, typeof(ReferenceClassVariable)),
                new ReferenceVariableType(typeof(ClassObject), true, typeof(ReferenceClassArrayVariable)),

                new ReferenceVariableType(typeof(Stage), false, typeof(ReferenceStageVariable)),
                new ReferenceVariableType(typeof(Stage), true, typeof(ReferenceStageArrayVariable)),

                new ReferenceVariableType(typeof(ReferenceObject), false, typeof(ReferenceObjectVariable)),
                new ReferenceVariableType(typeof(ReferenceObject), true, typeof(ReferenceObjectArrayVariable)),

                new ReferenceVariableType(typeof(UserReferenceObject), false, typeof(ReferenceUserVariable)),
                new ReferenceVariableType(typeof(UserReferenceObject), true, typeof(ReferenceUserArrayVariable)),
            };

            // Yields four distinct parameter types, since each appears twice, once per array flag.
            SupportedTypes = new HashSet<Type>(ReferenceVariableTypeCollection.Select(v => v.ParameterType));
        }

        public static IReadOnlyList<ReferenceVariableType> ReferenceVariableTypeCollection { get; }

        public static HashSet<Type> SupportedTypes { get; }

        /// <summary>
        /// Matches on exact type equality, so a derived type not listed gets no match; returns null
        /// when no row fits, for example for (typeof(string), false).
        /// </summary>
        public static Type GetVariableType(Type parameterType, bool isArray)
        {
            ReferenceVariableType type = ReferenceVariableTypeCollection.FirstOrDefault(v => v.ParameterType == parameterType && v.IsArray == isArray);

            return type?.VariableType;
        }
    }
}
