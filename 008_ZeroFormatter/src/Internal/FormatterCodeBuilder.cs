/*
 * Emits the formatter-holding parts of a type being built. BuildFields defines one private
 * read-only field per property, typed to the formatter for that property's type. BuildCtor emits a
 * parameterless constructor that fills those fields. BuildFields must run first, since the tuples
 * it returns are BuildCtor's input.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace ZeroFormatter.Internal
{
    internal static class FormatterCodeBuilder
    {
        public static (PropertyInfo property, FieldBuilder field, FormatterData data)[] BuildFields(
            PropertyInfo[] properties,
            Type resolverType,
            TypeBuilder typeBuilder
        )
        {
            var formattersInField = new (PropertyInfo property, FieldBuilder field, FormatterData data)[properties.Length];
            for (var i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                var type = ObjectHelper.GetResolverType(property.PropertyType, resolverType);
                var formatter = FormatterUtil.GetData(type, property.PropertyType);
                // A property named Age gets the field _s_AgeFormatter. InitOnly fields can only be
                // stored from a constructor, which is where BuildCtor sets them.
                var field = typeBuilder.DefineField("_s_" + property.Name + "Formatter", formatter.Type, FieldAttributes.Private | FieldAttributes.InitOnly);
                formattersInField[i] = (property, field, formatter);
            }
            return formattersInField;
        }

        public static void BuildCtor((PropertyInfo property, FieldBuilder field, FormatterData data)[] formattersInField, TypeBuilder typeBuilder, FormatterData data)
        {
            var il = typeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
                CallingConventions.Standard,
                Type.EmptyTypes).GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);
            // Runs the parameterless constructor of data's formatter type on the new instance
            // before any field is stored.
            il.Emit(OpCodes.Call, data.Ctor);

            foreach (var info in formattersInField)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, info.data.GetDefault);
                il.Emit(OpCodes.Stfld, info.field);
            }

            il.Emit(OpCodes.Ret);
        }
    }
}
