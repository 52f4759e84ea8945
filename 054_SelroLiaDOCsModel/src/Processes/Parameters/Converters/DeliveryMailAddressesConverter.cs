/*
 * Supplies the type converter for a process parameter holding mail recipients, turning strings,
 * dynamic values and collections into a flat object array. Each input item ends up as one of three
 * things: a user reference object kept as is, a bare address string parsed from text, or whatever
 * the reference conversion helper returns for it. Only conversion from a value is supported. The
 * two Supported queries return false, and the other inspection, creation and conversion-to members
 * throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Mail;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Parameters.Converters
{
    internal class DeliveryMailAddressesConverter : Converters.ParameterTypeConverter
    {
        internal override TypeConverter GetConverter( MacroContext context, ProcessParameterDescriptor descriptor )
        {
            // A new converter is created on each call; the context and descriptor are not used.
            return new ParameterTypeConverter();
        }

        private class ParameterTypeConverter : TypeConverter
        {
            private Type _stringType = typeof( string );

            public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
            {
                // For arrays the element type decides, so string[] and ReferenceObject[] are
                // accepted just like string and ReferenceObject.
                if ( sourceType.IsArray )
                    sourceType = sourceType.GetElementType();

                return _stringType.IsAssignableFrom( sourceType )
                    || typeof( DynamicType ).IsAssignableFrom( sourceType )
                    || typeof( ReferenceObject ).IsAssignableFrom( sourceType );
            }

            public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
            {
                // Values of any other type, including a single reference object, pass through
                // unchanged rather than being wrapped in an array.
                if ( !( value is string ) && !( value is DynamicType ) && !( value is IEnumerable ) )
                    return value;

                var items = new List<object>();
                var result = new List<object>();

                // A string is an IEnumerable of chars, so it is excluded here and kept as one
                // item.
                if ( value is IEnumerable enumerable && !( value is string ) )
                    items.AddRange( enumerable.OfType<object>() );
                else
                    items.Add( value );

                foreach ( object item in items )
                {
                    object itemValue = item;

                    if ( item is DynamicType dynamicValue )
                    {
                        // Only a DynamicType carrying a string is unwrapped; any other DynamicType
                        // goes on as it is to the reference conversion below.
                        if ( _stringType.IsAssignableFrom( dynamicValue.Type ) )
                            itemValue = dynamicValue.Value;
                    }

                    // This checks the original item rather than itemValue, so user objects are
                    // kept without going through the reference conversion.
                    if ( item is UserReferenceObject )
                    {
                        result.Add( item );
                        continue;
                    }

                    // This tests itemValue, so a string unwrapped from a DynamicType is also
                    // parsed as a mail address.
                    if ( itemValue is string text )
                    {
                        MailAddress address = null;
                        try
                        {
                            // MailAddress accepts a display name followed by an angle-bracketed
                            // address, and then only the address part is added; unparsable text
                            // leaves address null and falls through to the reference conversion.
                            address = new MailAddress( text );
                        }
                        catch
                        {
                        }

                        if ( address != null )
                        {
                            result.Add( address.Address );
                            continue;
                        }
                    }

                    // The helper's result is treated as a sequence and flattened into the result,
                    // so one item may add several objects or none.
                    var converted = ( IEnumerable )BaseVariablesHelper.ConvertArrayFrom( context, typeof( ReferenceObject ), itemValue );
                    result.AddRange( converted.OfType<object>() );
                }

                return result.ToArray();
            }

            public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
            {
                throw new NotSupportedException();
            }

            public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
            {
                throw new NotSupportedException();
            }

            public override object CreateInstance( ITypeDescriptorContext context, IDictionary propertyValues )
            {
                throw new NotSupportedException();
            }

            public override bool GetCreateInstanceSupported( ITypeDescriptorContext context )
            {
                throw new NotSupportedException();
            }

            public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value, Attribute[] attributes )
            {
                throw new NotSupportedException();
            }

            public override bool GetPropertiesSupported( ITypeDescriptorContext context )
            {
                return false;
            }

            public override StandardValuesCollection GetStandardValues( ITypeDescriptorContext context )
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesExclusive( ITypeDescriptorContext context )
            {
                throw new NotSupportedException();
            }

            public override bool GetStandardValuesSupported( ITypeDescriptorContext context )
            {
                return false;
            }
        }
    }
}
