using System.Xml;

namespace SelroLia.DOCs.Common
{
	public static partial class XmlAttributeExtensions
	{
		/// <summary>
		/// The attribute as an integer; defaultValue when the attribute is absent or empty.
		/// </summary>
		public static int GetIntAttribute(this XmlReader reader, string name, int defaultValue = 0)
		{
			var value = reader.GetAttribute(name);

			return string.IsNullOrEmpty(value) ? defaultValue : XmlConvert.ToInt32(value);
		}
	}
}
