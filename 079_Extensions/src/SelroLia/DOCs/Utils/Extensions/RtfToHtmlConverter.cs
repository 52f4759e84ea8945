using DevExpress.XtraRichEdit;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Преобразование Rtf =&gt; Html.
/// </summary>
public class RtfToHtmlConverter
{
	/// <summary>
	/// Конвертирует rtf-строку в html.
	/// </summary>
	/// <param name="rtfString">Конвертируемая rtf-строка.</param>
	/// <returns>Строка в формате html.</returns>
	public string Convert(string rtfString)
	{
		// Disposed after each call; no document state is kept between conversions.
		using var wordProcessor = new RichEditDocumentServer();
		wordProcessor.RtfText = rtfString;
		return wordProcessor.HtmlText;
	}
}
