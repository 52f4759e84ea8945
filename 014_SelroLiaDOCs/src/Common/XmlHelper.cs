using System.Text;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Common settings of the product's XML readers and writers.
	/// </summary>
	public static class XmlHelper
	{
		/// <summary>
		/// UTF-8 without a byte-order mark; the target stream or text stays open.
		/// </summary>
		public static XmlWriterSettings CreateWriterSettings()
		{
			return new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(false),
				CloseOutput = false,
			};
		}

		/// <summary>
		/// No DTD processing and no external resources; the source stream stays open.
		/// </summary>
		public static XmlReaderSettings CreateReaderSettings()
		{
			return new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null,
				CloseInput = false,
			};
		}
	}
}
