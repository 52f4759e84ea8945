/*
 * Converts between ComplexHierarchyLink values and strings, integers and Guids for the
 * type-descriptor framework, through the one shared Instance. Reading from a string resolves a
 * three-part Guid path against a ServerConnection passed as the context's Instance: first the
 * reference, then an object in it, then a hierarchy link among that object's parents. Writing
 * yields the link itself, its string form, its Id or its Guid. The members not about conversion
 * report that they are unsupported.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Common.Helpers;
using System.Linq;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	internal sealed class HierarchyLinkTypeConverter : TypeConverter
	{
		private static readonly HashSet<Type> _fromTypes;
		private static readonly HashSet<Type> _toTypes;

		private static readonly Type _stringType = typeof(string);
		private static readonly Type _guidType = typeof(Guid);
		private static readonly Type _intType = typeof(int);
		private static readonly Type _dateTimeType = typeof(DateTime);
		private static readonly Type _hierarchyLinkType = typeof(ComplexHierarchyLink);

		/// <summary>
		/// The static constructor fills both type sets before any member can read them. Instance is
		/// the only object of this type, because the constructor is private.
		/// </summary>
		static HierarchyLinkTypeConverter()
		{
			Instance = new HierarchyLinkTypeConverter();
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

		private HierarchyLinkTypeConverter()
		{
		}

		public static HierarchyLinkTypeConverter Instance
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
			// Accepts ComplexHierarchyLink and its subclasses, plus string. ConvertTo can produce
			// int and Guid, but neither can be read back.
			return _hierarchyLinkType.IsAssignableFrom(sourceType) || _fromTypes.Contains(sourceType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// The right-hand test is true for object or any base type of ComplexHierarchyLink. A
			// null destination fails both halves, so the result is false.
			return (_toTypes.Contains(destinationType) && destinationType != _dateTimeType) || destinationType?.IsAssignableFrom(_hierarchyLinkType) == true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A link needs no lookup, so it is returned before the context checks and works even
			// with a null context.
			if (value is ComplexHierarchyLink)
			{
				return value;
			}

			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// The connection is needed to look up the reference. Any other Instance, including
			// null, throws.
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
				// The expected text is reference Guid, object Guid and link Guid, joined by dots
				// and each optionally in brackets, since Trim strips brackets from both ends. For
				// example, "[g1].[g2].[g3]" splits into three parts, while "g1.g2" splits into two
				// and returns null.
				string[] splittedString = ((string)value).Split('.');
				if (splittedString.Length != 3)
				{
					return null;
				}

				// A part that fails to parse, or a link Guid equal to default, returns null
				// instead of throwing, as each lookup below also does.
				if (!Guid.TryParse(splittedString[0].Trim('[', ']'), out Guid referenceGuid) ||
					!Guid.TryParse(splittedString[1].Trim('[', ']'), out Guid referenceObjectGuid) ||
					!Guid.TryParse(splittedString[2].Trim('[', ']'), out Guid hierarchyLinkGuid) ||
					hierarchyLinkGuid == default)
				{
					return null;
				}

				// The lookup chain runs from the reference by Guid, to the object found in it, to
				// that object's Parents. A missing step at any point yields null.
				Reference reference = ProcessesReferencesStorage.GetReferenceIfSystem(connection, referenceGuid);
				if (reference == null)
				{
					return null;
				}

				ReferenceObject referenceObject = reference.Find(referenceObjectGuid);
				if (referenceObject == null)
				{
					return null;
				}

				ReferenceObjectCollection parents = referenceObject.Parents;
				if (parents == null)
				{
					return null;
				}

				// Matches the link by Guid among the parents' hierarchy links. When nothing
				// matches, FirstOrDefault gives null.
				return parents.GetHierarchyLinks().FirstOrDefault(hl => hl.Guid == hierarchyLinkGuid);
			}

			if (CanConvertFrom(context, type))
			{
				return value as ComplexHierarchyLink;
			}

			// Values that are neither strings nor links, such as an int, fail CanConvertFrom and
			// end here.
			throw new NotSupportedException(value?.GetType().FullName);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Only links can be converted out. Anything else, including null, throws
			// InvalidOperationException with the value's type name.
			if (!(value is ComplexHierarchyLink link))
			{
				throw new InvalidOperationException(value?.GetType().FullName);
			}

			if (!CanConvertTo(context, destinationType))
			{
				throw new InvalidOperationException(destinationType.FullName);
			}

			// This is checked before string, so object or a base type gets the link itself rather
			// than its text.
			if (destinationType.IsAssignableFrom(_hierarchyLinkType))
			{
				return value;
			}

			if (destinationType == _stringType)
			{
				// ConvertFrom parses only the three-part Guid form, so reading this text back
				// works only if ComplexHierarchyLink.ToString produces that form.
				return link.ToString();
			}

			// DateTime is refused by CanConvertTo, so it never reaches the branches below.
			if (destinationType == _intType)
			{
				return link.Id;
			}

			if (destinationType == _guidType)
			{
				return link.Guid;
			}

			throw new NotSupportedException(destinationType?.FullName);
		}
	}
}
