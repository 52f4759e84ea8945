using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// String helpers of the processes plug-in: texts made fit for XML attributes and for fields of
	/// 255 characters.
	/// </summary>
	internal static class StringCodeExtensions
	{
		private const int _maxFieldLength = 255;

		/// <summary>
		/// The string without the characters XML cannot hold (control characters, lone surrogates),
		/// so it can be written into an attribute; null gives null.
		/// </summary>
		public static string ReplaceXmlEscapeSymbols(this string value)
		{
			if (value == null || value.All(XmlConvert.IsXmlChar))
				return value;

			var builder = new StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				if (XmlConvert.IsXmlChar(value[i]))
					builder.Append(value[i]);
				else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
					builder.Append(value[i]).Append(value[++i]);
			}

			return builder.ToString();
		}

		/// <summary>
		/// The string cut to 255 characters (a text field's length); null gives null.
		/// </summary>
		public static string TrimEnd255(this string value)
		{
			return value == null || value.Length <= _maxFieldLength ? value : value.Substring(0, _maxFieldLength);
		}
	}
}
