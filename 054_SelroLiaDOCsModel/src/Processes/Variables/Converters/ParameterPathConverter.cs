/*
 * Converts strings and ReferencePath values into ParameterPath objects, and ReferencePath values
 * back into strings, through one shared instance exposed by Instance. A string is parsed by
 * ReferencePath.TryParse using the ServerConnection found in context.Instance. The parsed or given
 * ReferencePath is then wrapped in a new ParameterPath. The conversion pair mirrors
 * LinkPathConverter; the property, standard-value, validation and instance-creation members report
 * false or throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class ParameterPathConverter : TypeConverter
	{
		/// <summary>
		/// Exact destination types for CanConvertTo; any type a ReferencePath is assignable to is
		/// accepted as well.
		/// </summary>
		private static readonly HashSet<Type> _toTypes;
		/// <summary>
		/// Exact source types for CanConvertFrom; ParameterPath and its subtypes are accepted as
		/// well.
		/// </summary>
		private static readonly HashSet<Type> _fromTypes;

		private static readonly Type _parameterPathType = typeof(ParameterPath);

		static ParameterPathConverter()
		{
			Instance = new ParameterPathConverter();
			_toTypes = new HashSet<Type> { TypesHelper.StringType, TypeHelper.ReferencePathType };
			_fromTypes = new HashSet<Type> { TypesHelper.StringType, TypeHelper.ReferencePathType };
		}

		private ParameterPathConverter()
		{
		}

		public static ParameterPathConverter Instance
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
			return _parameterPathType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// A null destination yields false. Example: object passes because a ReferencePath is
			// assignable to it.
			return _toTypes.Contains(destinationType) || destinationType?.IsAssignableFrom(TypeHelper.ReferencePathType) == true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Context, connection and value are validated before the type check, so a
			// ParameterPath input also needs a ServerConnection context.
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (!(context.Instance is ServerConnection connection))
			{
				throw new ArgumentNullException(nameof(connection));
			}

			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			Type type = value.GetType();
			// Rejected source types throw InvalidOperationException with the type name.
			if (!CanConvertFrom(context, type))
			{
				throw new InvalidOperationException(type.FullName);
			}

			if (_parameterPathType.IsAssignableFrom(type))
			{
				return value;
			}

			if (type == TypesHelper.StringType)
			{
				// A failed parse or a null path returns null instead of throwing.
				return ReferencePath.TryParse((string)value, connection, out ReferencePath path) && path != null ? new ParameterPath(path) : null;
			}
			
			if (type == TypeHelper.ReferencePathType)
			{
				return new ParameterPath((ReferencePath)value);
			}

			throw new NotSupportedException(type.FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only ReferencePath values are converted to other types; null or anything else throws
			// InvalidOperationException.
			if (!(value is ReferencePath path))
			{
				throw new InvalidOperationException(value?.GetType().FullName);
			}

			if (!CanConvertTo(context, destinationType))
			{
				throw new InvalidOperationException(destinationType.FullName);
			}

			// Destinations that can hold a ReferencePath get the value back unchanged, ahead of
			// the string conversion.
			if (destinationType.IsAssignableFrom(TypeHelper.ReferencePathType))
			{
				return value;
			}

			if (destinationType == TypesHelper.StringType)
			{
				return path.ToString();
			}

			if (destinationType == TypeHelper.ReferencePathType)
			{
				return path;
			}

			throw new NotSupportedException(destinationType?.FullName);
		}
	}
}
