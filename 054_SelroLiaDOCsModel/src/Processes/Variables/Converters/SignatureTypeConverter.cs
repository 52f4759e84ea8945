/*
 * Resolves signature types for process variables from a name, Guid or integer Id by searching the
 * connection's SignatureTypes list, and turns a SignatureType back into one of those three keys.
 * Lookups need a ServerConnection passed as context.Instance, except when the value is already a
 * SignatureType. A key that matches nothing yields null rather than an exception. Design-time
 * features such as properties, standard values and instance creation are reported as unsupported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class SignatureTypeConverter : TypeConverter
	{
		/// <summary>
		/// All type fields are set here. Instance is created before the type sets are filled, which
		/// does no harm because the private constructor does nothing.
		/// </summary>
		static SignatureTypeConverter()
		{
			_stringType = typeof(string);
			_guidType = typeof(Guid);
			_intType = typeof(int);
			_signatureType = typeof(SignatureType);

			Instance = new SignatureTypeConverter();

			_toTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType,
			};

			_fromTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType,
			};
		}

		private SignatureTypeConverter()
		{
		}

		public static SignatureTypeConverter Instance { get; }

		public sealed override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Any SignatureType or derived type is accepted as a source, as are exactly string,
			// Guid and int. Other types, such as long or a nullable Guid, return false.
			if (_signatureType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType))
				return true;
			
			return false;
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Destinations are string, Guid, int, or any type that a SignatureType can be assigned
			// to, such as object or SignatureType itself.
			if (_toTypes.Contains(destinationType) || destinationType != null && destinationType.IsAssignableFrom(_signatureType))
				return true;
			
			return false;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// An existing SignatureType is passed through first, so this case needs no context or
			// connection.
			if (value is SignatureType)
				return value;

			if (context == null)
				throw new ArgumentNullException("context");
			
			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			if (value == null)
				throw new ArgumentNullException("value");

			Type type = value.GetType();

			if (!CanConvertFrom(context, type))
				throw new InvalidOperationException(type.FullName);

            List<SignatureType> signatures = connection.SignatureTypes;

            if (type == _stringType)
            {
                var name = (string)value;

                // Name matching ignores letter case. FirstOrDefault returns null for an unknown
                // name instead of throwing.
                return signatures.FirstOrDefault(st => string.Compare(st.Name, name, true) == 0);
            }

            if (type == _guidType)
            {
                var guid = (Guid)value;

                return signatures.FirstOrDefault(st => st.Guid == guid);
            }

            if (type == _intType)
            {
                int id = (int)value;

                return signatures.FirstOrDefault(st => st.Id == id);
            }
            
            throw new NotSupportedException(type.FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (!(value is SignatureType signature))
				throw new InvalidOperationException();

			if (!CanConvertTo(context, destinationType))
				throw new InvalidOperationException(destinationType.FullName);

			if (destinationType != null)
			{
				// For object or SignatureType destinations, the same instance is returned
				// unchanged.
				if (destinationType.IsAssignableFrom(_signatureType))
					return value;
			}

            if (destinationType == _stringType)
            {
                // The string form comes from SignatureType.ToString, not from Name. A round trip
                // through ConvertFrom therefore finds the signature only if that text equals its
                // Name, ignoring case.
                return signature.ToString();
            }

            if (destinationType == _intType)
            {
                return signature.Id;
            }

            if (destinationType == _guidType)
            {
                return signature.Guid;
            }
                
            throw new NotSupportedException(destinationType?.FullName);
        }

		/// <summary>
		/// These design-time members report no support: the Get...Supported methods return false
		/// and the rest throw NotSupportedException.
		/// </summary>
		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			throw new NotSupportedException();
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override System.ComponentModel.PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			throw new NotSupportedException();
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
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
		
		public override bool IsValid(ITypeDescriptorContext context, object value)
		{
			throw new NotSupportedException();
		}

		private static readonly HashSet<Type> _toTypes;
        private static readonly HashSet<Type> _fromTypes;

		private static readonly Type _stringType;
		private static readonly Type _guidType;
		private static readonly Type _intType;

        private static readonly Type _signatureType;
	}
}
