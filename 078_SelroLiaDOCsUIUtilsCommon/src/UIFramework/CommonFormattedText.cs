namespace SelroLia.DOCs.UI.Utils.Common.UIFramework
{
	/// <summary>
	/// Framework-neutral text to draw or measure: the text and its style.
	/// </summary>
	public class CommonFormattedText
	{
		public CommonFormattedText(string text, TextStyleParameters typeface)
		{
			Text = text;
			Typeface = typeface;
		}

		public string Text { get; }

		public TextStyleParameters Typeface { get; }
	}
}
