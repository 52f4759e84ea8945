/*
 * Converts parameter paths to and from text through one stateless shared instance. ConvertTo
 * writes a ReferencePath in Guid mode. ConvertFrom parses the text against the ServerConnection
 * that callers must pass as context.Instance, then wraps the result in a new ParameterPath.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	internal class ParameterPathConverter : TypeConverter
	{
		private static readonly Type _stringType = typeof( string );

		private ParameterPathConverter()
		{
		}

		/// <summary>
		/// The private constructor makes this the only instance, and since it keeps no state
		/// between calls, one instance serves every caller.
		/// </summary>
		internal static ParameterPathConverter Instance { get; } = new ParameterPathConverter();

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (!(value is ReferencePath path))
				throw new ArgumentException(nameof(value));

			// Guid mode is used here, and ParameterPath text must be read back through
			// ReferencePath.TryParse with the same connection.
			return path.Serialize(ObjectSerializationMode.Guid, true);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// The connection comes only from context.Instance, and any other instance, including
			// null, raises ArgumentNullException.
			if (!(context.Instance is ServerConnection connection))
				throw new ArgumentNullException(nameof(connection));

			// Non-string input becomes null through the as cast, and a failed parse or a null path
			// returns null instead of throwing.
			if (ReferencePath.TryParse(value as string, connection, out var path) && path != null)
				return new ParameterPath(path);

			return null;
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
