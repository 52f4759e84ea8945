/*
 * Converts ReferenceInfo values to their Guid string and back, resolving lookups through the
 * ServerConnection that callers must pass as context.Instance. The class is a stateless singleton
 * reached through Instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class ReferenceInfoTypeConverter : TypeConverter
	{
		private static readonly Type _stringType = typeof( string );

		private ReferenceInfoTypeConverter()
		{
		}

		internal static ReferenceInfoTypeConverter Instance { get; } = new ReferenceInfoTypeConverter();

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (!(value is ReferenceInfo reference))
				throw new ArgumentException(nameof(value));

			// Only the Guid is written, so reading the value back depends on the catalog holding
			// that same Guid.
			return reference.Guid.ToString();
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// If context.Instance is anything other than a ServerConnection, the code raises
			// ArgumentNullException rather than a cast error.
			if (!(context.Instance is ServerConnection connection))
				throw new ArgumentNullException(nameof(connection));

			// Text that isn't a parseable Guid, including null or non-string input, returns null
			// before the catalog is consulted.
			if (!Guid.TryParse(value as string, out Guid guid))
				return null;

			return connection.ReferenceCatalog.Find(guid);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == _stringType;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _stringType;
		}
	}
}
