/*
 * Writes a Stage as its Guid string and reads it back by searching the stages of the
 * ServerConnection supplied as context.Instance, using one stateless shared instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class StageTypeConverter : TypeConverter
	{
		private static readonly Type _stringType = typeof( string );

		private StageTypeConverter()
		{
		}

		internal static StageTypeConverter Instance { get; } = new StageTypeConverter();

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (!(value is Stage stage))
				throw new ArgumentException(nameof(value));

			// The Guid string is the whole serialized form, and none of the stage's other data is
			// written.
			return stage.Guid.ToString();
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			if (!(context.Instance is ServerConnection connection))
				throw new ArgumentNullException(nameof(connection));

			// Null, non-string or malformed text returns null before any lookup.
			if (!Guid.TryParse(value as string, out Guid guid))
				return null;

			// Takes the first stage with that Guid, and if none matches, the result is null.
			return connection.Stages.FirstOrDefault(s => s.Guid == guid);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Only string sources are accepted, matching what ConvertTo produces.
			return sourceType == _stringType;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _stringType;
		}
	}
}
