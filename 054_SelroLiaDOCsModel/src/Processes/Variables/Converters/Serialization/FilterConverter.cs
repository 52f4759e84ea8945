/*
 * Converts process-variable filters to and from XML strings, using the ServerConnection passed as
 * context.Instance. ConvertTo accepts either a FilterType or a bare Filter and serializes it with
 * XmlSerializerManager. ConvertFrom deserializes the string into a FilterType, so a Filter that
 * was written out comes back wrapped.
 */
using System;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Processes;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class FilterConverter : TypeConverter
	{
		private FilterConverter()
		{
		}

		internal static FilterConverter Instance { get; } = new FilterConverter();

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _stringType;
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// The connection is required before the destination type is checked, so a missing
			// ServerConnection throws ArgumentNullException even when the destination is
			// unsupported.
			if (context == null)
				throw new ArgumentNullException("context");

			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException("value");

			var data = value as FilterType;

			if (data == null)
			{
				var filter = value as Filter;

				if (filter != null)
				{
					// A bare Filter is wrapped in a ProcessFilter inside a new FilterType, so both
					// accepted inputs serialize to the same FilterType form.
					data = new FilterType { Filter = new ProcessFilter(filter) };
				}
				else
				{
					throw new ArgumentException("value");
				}
			}

			return XmlSerializerManager.Serialize(data, connection, true, true);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == _stringType;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			// A non-string value reaches the deserializer as null because of the as cast.
			return XmlSerializerManager.Deserialize<FilterType>(value as string, connection, true);
		}

		private static readonly Type _stringType = typeof(string);
	}
}
