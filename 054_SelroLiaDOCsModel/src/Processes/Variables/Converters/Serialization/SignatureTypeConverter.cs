/*
 * Writes a SignatureType as its Guid string and reads it back by searching the signature types of
 * the ServerConnection passed as context.Instance. The class is a stateless singleton reached
 * through Instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class SignatureTypeConverter : TypeConverter
	{
		private static readonly Type _stringType = typeof( string );

		private SignatureTypeConverter()
		{
		}

		internal static SignatureTypeConverter Instance { get; } = new SignatureTypeConverter();

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (!(value is SignatureType signatureType))
				throw new ArgumentException(nameof(value));

			// Only the Guid survives, so on reading, the other properties come from whatever the
			// connection holds.
			return signatureType.Guid.ToString();
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// If context.Instance is anything that isn't a ServerConnection, the code raises
			// ArgumentNullException.
			if (!(context.Instance is ServerConnection connection))
				throw new ArgumentNullException(nameof(connection));

			// Unparseable or non-string input returns null without touching the connection.
			if (!Guid.TryParse(value as string, out Guid guid))
				return null;

			// This is a linear search that takes the first match, and an unknown Guid returns
			// null.
			return connection.SignatureTypes.FirstOrDefault(st => st.Guid == guid);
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
