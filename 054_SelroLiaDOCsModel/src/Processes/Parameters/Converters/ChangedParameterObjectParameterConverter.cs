/*
 * Chooses a TypeConverter for a process parameter based on the runtime type of the macro context.
 * A link-change context gets ObjectParameter, which turns a reference object, or a dynamic value
 * holding one, into a bracketed identifier of the object's parameter group and the object. Any
 * other context gets DynamicTypeParameter, which turns a dynamic value into a string or returns
 * its inner value as is. The two event-context subclasses only copy an existing context through
 * the base constructor, and GetConverter tests that type to decide. Both converters work only in
 * the convert-from direction: their other TypeConverter members throw NotSupportedException or
 * report false.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;
using SelroLia.DOCs.Model.Tools.RightsEditor;
using SelroLia.DOCs.Model.Tools.Treeview;

namespace SelroLia.DOCs.Model.Processes.Parameters.Converters
{
    /// <summary>
    /// Wrapping a context in this type is what makes GetConverter return the object converter
    /// instead of the dynamic-type converter.
    /// </summary>
    internal class LinkChangeEventContext : EventContext
    {
        internal LinkChangeEventContext(EventContext context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// GetConverter does not test for this type, so a context wrapped here gets the dynamic-type
    /// converter like any other non-link context.
    /// </summary>
    internal class ParameterChangeEventContext : EventContext
    {
        internal ParameterChangeEventContext(EventContext context)
            : base(context)
        {
        }
    }

    internal class ChangedParameterObjectParameterConverter : ParameterTypeConverter
    {
        /// <summary>
        /// The object converter receives the macro context through its Context property; the
        /// dynamic-type converter is created with no state.
        /// </summary>
        internal override TypeConverter GetConverter(MacroContext context, ProcessParameterDescriptor descriptor)
        {
            if (context is LinkChangeEventContext)
            {
                return new ObjectParameter
                {
                    Context = context
                };
            }
            else
            {
                return new DynamicTypeParameter();
            }
        }

        /// <summary>
        /// Used for every context except a link-change one. It accepts any source type and produces
        /// a value only when the input can be turned into a DynamicType.
        /// </summary>
        private class DynamicTypeParameter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Accepting every type means TryConvertFrom always goes on to ConvertFrom and
                // reports success, so input that cannot be handled comes back as a null result
                // rather than being rejected.
                return true;
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value == null)
                    return null;

                Type valueType = value.GetType();
                // Converts in two steps: first the input to a DynamicType, then the DynamicType's
                // inner value to a string, using the converter registered for its declared Type.
                if (BaseVariablesHelper.CanConvertTo(context, valueType, typeof(DynamicType)))
                {
                    DynamicType varDynType = BaseVariablesHelper.ConvertTo(context, valueType, typeof(DynamicType), value) as DynamicType;
                    if (varDynType == null)
                        return null;

                    if (BaseVariablesHelper.CanConvertTo(context, varDynType.Type, typeof(string)))
                    {
                        return BaseVariablesHelper.ConvertTo(context, varDynType.Type, typeof(string), varDynType.Value);
                    }
                    else
                    {
                        // Fallback when there is no string conversion for the inner type.
                        // IConvertible values such as numbers, dates and booleans go through
                        // Convert.ToString, which uses the current culture and not the culture
                        // argument. Any other value is returned unchanged.
                        return (varDynType.Value is IConvertible) ? Convert.ToString(varDynType.Value) : varDynType.Value;
                    }
                }

                // Input that cannot become a DynamicType gives null.
                return null;
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // The convert-to direction is not supported, so callers may use only
                // CanConvertFrom and ConvertFrom on this converter.
                throw new NotSupportedException();
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                throw new NotSupportedException();
            }

            public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
            {
                throw new NotSupportedException();
            }

            public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                throw new NotSupportedException();
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                // Returning false tells TypeDescriptor-style callers that properties are
                // unavailable, so they should not reach GetProperties, which throws.
                return false;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                // Reports no standard values, so the throwing GetStandardValues members are not
                // expected to be called.
                return false;
            }
        }

        /// <summary>
        /// Converter for link-change contexts. It accepts only reference objects and dynamic
        /// values, and produces an identifier string for a master object.
        /// </summary>
        private class ObjectParameter : TypeConverter
        {
            /// <summary>
            /// Set by GetConverter from the macro context it was chosen for.
            /// </summary>
            public MacroContext Context { get; internal set; }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // IsAssignableFrom means subclasses of ReferenceObject and DynamicType are
                // accepted too.
                if (typeof(ReferenceObject).IsAssignableFrom(sourceType) ||
                    typeof(DynamicType).IsAssignableFrom(sourceType))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // CanConvertFrom answers false for other types, but calling ConvertFrom with one,
                // or with null (which matches neither test), throws InvalidOperationException.
                if (!(value is ReferenceObject) && !(value is DynamicType))
                    throw new InvalidOperationException();

                if (value is DynamicType varDynType)
                {
                    // A dynamic value is unwrapped to a reference object with the helper. If its
                    // declared type has no such conversion, the result is null.
                    if (BaseVariablesHelper.CanConvertTo(context, varDynType.Type, typeof(ReferenceObject)))
                    {
                        value = BaseVariablesHelper.ConvertTo(context, varDynType.Type, typeof(ReferenceObject), varDynType.Value);
                    }
                    else
                    {
                        return null;
                    }
                }

                ReferenceObject ro = (ReferenceObject)value;
                // A null conversion result, or an object whose IsMaster is false, gives null.
                if (ro == null || !ro.IsMaster)
                    return null;

                // For a parameter group Guid G and an object Guid O the result is "[G].[O]", with
                // each Guid in its default hyphenated form.
                return $"[{ro.Reference.ParameterGroup.Guid}].[{ro.Guid}]";
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // As with the dynamic-type converter, only the convert-from direction is
                // supported.
                throw new NotSupportedException();
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                throw new NotSupportedException();
            }

            public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
            {
                throw new NotSupportedException();
            }

            public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                throw new NotSupportedException();
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                // Reports that properties and standard values are unsupported, so the throwing
                // members behind them are not reached.
                return false;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return false;
            }
        }
    }
}
