/*
 * Converts strings and ReferencePath values into LinkPath objects, and ReferencePath values back
 * into strings, through one shared instance exposed by Instance. Parsing a string needs a
 * ServerConnection supplied as context.Instance and goes through ReferencePath.TryParse. A given
 * ReferencePath is wrapped in a new LinkPath. Only conversion in these two directions is
 * supported; the property, standard-value, validation and instance-creation members report false
 * or throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class LinkPathConverter : TypeConverter
	{
		/// <summary>
		/// Exact destination types for CanConvertTo, on top of any type a ReferencePath can be
		/// assigned to.
		/// </summary>
		private static readonly HashSet<Type> _toTypes;
		/// <summary>
		/// Exact source types for CanConvertFrom, on top of LinkPath and its subtypes.
		/// </summary>
		private static readonly HashSet<Type> _fromTypes;

		private static readonly Type _linkPathType = typeof(LinkPath);

		static LinkPathConverter()
		{
			Instance = new LinkPathConverter();
			_toTypes = new HashSet<Type> { TypesHelper.StringType, TypeHelper.ReferencePathType };
			_fromTypes = new HashSet<Type> { TypeHelper.ReferencePathType, TypesHelper.StringType };
		}

		private LinkPathConverter()
		{
		}

		public static LinkPathConverter Instance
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
			return _linkPathType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return _toTypes.Contains(destinationType) || destinationType?.IsAssignableFrom(TypeHelper.ReferencePathType) == true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// All three arguments are checked before the source type, so even a LinkPath input
			// needs a ServerConnection context.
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
			// Unsupported source types fail here with an InvalidOperationException naming the
			// type, not with the NotSupportedException at the end.
			if (!CanConvertFrom(context, type))
			{
				throw new InvalidOperationException(type.FullName);
			}

			if (_linkPathType.IsAssignableFrom(type))
			{
				return value;
			}

			if (type == TypesHelper.StringType)
			{
				// A failed parse or a null parsed path gives null rather than an exception, so
				// callers must handle a null result.
				return ReferencePath.TryParse((string)value, connection, out ReferencePath path) && path != null ? new LinkPath(path) : null;
			}
			
			if (type == TypeHelper.ReferencePathType)
			{
				return new LinkPath((ReferencePath)value);
			}
			
			throw new NotSupportedException(type.FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The value must be a ReferencePath; a null or any other value throws
			// InvalidOperationException.
			if (!(value is ReferencePath path))
			{
				throw new InvalidOperationException(value?.GetType().FullName);
			}

			if (!CanConvertTo(context, destinationType))
			{
				throw new InvalidOperationException(destinationType.FullName);
			}

			// Any destination that a ReferencePath fits into, such as object, gets the value back
			// unchanged.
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
