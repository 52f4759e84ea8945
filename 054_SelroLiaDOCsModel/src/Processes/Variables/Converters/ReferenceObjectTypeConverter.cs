/*
 * Converts between ReferenceObject values and their string, int or Guid forms through one shared
 * instance exposed by Instance. A string holding two bracketed GUIDs separated by a dot is
 * resolved with the ServerConnection from context.Instance. It goes first to a reference through
 * ProcessesReferencesStorage.GetReferenceIfSystem and then to an object in that reference through
 * Find. Converting the other way reads ToString, Id or Guid from the object. Property,
 * standard-value, validation and instance-creation members report false or throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class ReferenceObjectTypeConverter : TypeConverter
	{
		/// <summary>
		/// Source types accepted besides ReferenceObject and its subtypes; holds only string.
		/// </summary>
		private static readonly HashSet<Type> _fromTypes;
		/// <summary>
		/// Exact destination types that CanConvertTo accepts, alongside any type a ReferenceObject
		/// is assignable to.
		/// </summary>
		private static readonly HashSet<Type> _toTypes;

		private static readonly Type _stringType = typeof(string);
		private static readonly Type _guidType = typeof(Guid);
		private static readonly Type _intType = typeof(int);
		private static readonly Type _dateTimeType = typeof(DateTime);
		private static readonly Type _referenceObjectType = typeof(ReferenceObject);

		static ReferenceObjectTypeConverter()
		{
			Instance = new ReferenceObjectTypeConverter();
			_toTypes = new HashSet<Type>
			{
				_stringType,
				_guidType,
				_intType,
				_dateTimeType
			};
			
			_fromTypes = new HashSet<Type>
			{
				_stringType
			};
		}

		private ReferenceObjectTypeConverter()
		{
		}

		public static ReferenceObjectTypeConverter Instance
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
			return _referenceObjectType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return _toTypes.Contains(destinationType) || destinationType?.IsAssignableFrom(_referenceObjectType) == true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// An existing ReferenceObject short-circuits before the context and null checks.
			if (value is ReferenceObject)
			{
				return value;
			}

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
			if (_stringType.IsAssignableFrom(type))
			{
				// The expected form is "[referenceGuid].[objectGuid]". For example, a string with
				// three dot-separated parts fails the length check and yields null.
				string[] splittedString = ((string)value).Split('.');
				if (splittedString.Length != 2)
				{
					return null;
				}

				// Brackets are trimmed from both ends of each part; if either part is not a GUID,
				// the result is null.
				if (!Guid.TryParse(splittedString[0].Trim('[', ']'), out Guid referenceGuid) ||
					!Guid.TryParse(splittedString[1].Trim('[', ']'), out Guid referenceObjectGuid))
				{
					return null;
				}

				// If GetReferenceIfSystem gives null, the null-conditional call makes the whole
				// result null; otherwise the result is whatever Find returns for the object GUID.
				return ProcessesReferencesStorage.GetReferenceIfSystem(connection, referenceGuid)?.Find(referenceObjectGuid);
			}

			if (CanConvertFrom(context, type))
			{
				return value as ReferenceObject;
			}

			throw new NotSupportedException(value?.GetType().FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only ReferenceObject values are converted; null or any other value throws
			// InvalidOperationException with its type name.
			if (!(value is ReferenceObject referenceObject))
			{
				throw new InvalidOperationException(value?.GetType().FullName);
			}

			if (!CanConvertTo(context, destinationType))
			{
				throw new InvalidOperationException(destinationType.FullName);
			}

			// This is tried before the exact matches, so object or a base type of ReferenceObject
			// returns the object itself.
			if (destinationType.IsAssignableFrom(_referenceObjectType))
			{
				return value;
			}

			if (destinationType == _stringType)
			{
				return referenceObject.ToString();
			}

			if (destinationType == _intType)
			{
				return referenceObject.Id;
			}

			if (destinationType == _guidType)
			{
				return referenceObject.Guid;
			}

			throw new NotSupportedException(destinationType?.FullName);
		}
	}
}
