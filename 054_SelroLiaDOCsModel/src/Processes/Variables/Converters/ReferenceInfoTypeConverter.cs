/*
 * Converts between ReferenceInfo values and their string, int or Guid keys through one shared
 * instance exposed by Instance. Converting from a key needs a ServerConnection in context.Instance
 * and looks the key up with the matching ReferenceCatalog.Find overload. Converting to a key reads
 * ToString, Id or Guid from the ReferenceInfo. Property, standard-value, validation and
 * instance-creation members report false or throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal class ReferenceInfoTypeConverter : TypeConverter
	{
		/// <summary>
		/// Exact destination types for CanConvertTo; any type a ReferenceInfo is assignable to also
		/// passes.
		/// </summary>
		private static readonly HashSet<Type> _toTypes;
		/// <summary>
		/// Exact source types for CanConvertFrom: the three key types, plus ReferenceInfo and its
		/// subtypes.
		/// </summary>
		private static readonly HashSet<Type> _fromTypes;

		private static readonly Type _stringType = typeof(string);
		private static readonly Type _guidType = typeof(Guid);
		private static readonly Type _intType = typeof(int);
		private static readonly Type _referenceInfoType = typeof(ReferenceInfo);

		static ReferenceInfoTypeConverter()
		{
			Instance = new ReferenceInfoTypeConverter();
			_toTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType
			};
			
			_fromTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType
			};
		}

		private ReferenceInfoTypeConverter()
		{
		}

		public static ReferenceInfoTypeConverter Instance
		{
			get;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			throw new NotSupportedException();
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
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

		public sealed override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return _referenceInfoType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return _toTypes.Contains(destinationType) || destinationType?.IsAssignableFrom(_referenceInfoType) == true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// An existing ReferenceInfo is returned before any argument check, so it needs no
			// context.
			if (value is ReferenceInfo)
			{
				return value;
			}

			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// A context whose Instance is not a ServerConnection throws ArgumentNullException
			// naming the connection.
			if (!(context.Instance is ServerConnection connection))
			{
				throw new ArgumentNullException(nameof(connection));
			}

			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			Type type = value.GetType();
			// Types outside the accepted set throw InvalidOperationException with the type name;
			// exact type equality then selects the Find overload.
			if (!CanConvertFrom(context, type))
			{
				throw new InvalidOperationException(type.FullName);
			}

			if (type == _stringType)
			{
				var str = (string)value;
				// The result is whatever ReferenceCatalog.Find returns for the string; no parsing
				// happens here.
				return connection.ReferenceCatalog.Find(str);
			}

			if (type == _intType)
			{
				var id = (int)value;
				return connection.ReferenceCatalog.Find(id);
			}

			if (type == _guidType)
			{
				var guid = (Guid)value;
				return connection.ReferenceCatalog.Find(guid);
			}

			throw new NotSupportedException(type.FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only ReferenceInfo values are converted; null or another type throws
			// InvalidOperationException without a message.
			if (!(value is ReferenceInfo info))
			{
				throw new InvalidOperationException();
			}

			if (!CanConvertTo(context, destinationType))
			{
				throw new InvalidOperationException(destinationType.FullName);
			}

			// Destinations such as object that can hold a ReferenceInfo get the value unchanged
			// before the key branches are tried.
			if (destinationType.IsAssignableFrom(_referenceInfoType))
			{
				return value;
			}

			if (destinationType == _stringType)
			{
				return info.ToString();
			}

			if (destinationType == _intType)
			{
				return info.Id;
			}

			if (destinationType == _guidType)
			{
				return info.Guid;
			}

			throw new NotSupportedException(destinationType?.FullName);
		}
	}
}
