/*
 * Converts between color text and Color or ARGB values. Parsing uses ColorConverter, and empty
 * text falls back to defaultValue, or leaves the setter uncalled when there is no default.
 * Formatting writes "#" plus eight uppercase hex digits, so -1 becomes "#FFFFFFFF", and null
 * becomes null.
 */
using System;
using System.Drawing;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles;

public static class TextToColorConverter
{
	private static Color? GetColor(String text)
	{
		if (text.IsNullOrEmpty())
			return null;

		var converter = new ColorConverter();
		return (Color?)converter.ConvertFromString(text);
	}

	public static void TrySetColor(String text, Action<Color> setter, Color? defaultValue = null)
	{
		var color = GetColor(text);
		if (color != null)
		{
			setter(color.Value);
			return;
		}

		if (defaultValue != null)
			setter(defaultValue.Value);
	}

	public static void TrySetColor(String text, Action<Int32> setter, Int32? defaultValue = null)
	{
		var color = GetColor(text);
		if (color != null)
		{
			setter(color.Value.ToArgb());
			return;
		}

		if (defaultValue != null)
			setter(defaultValue.Value);
	}

	public static String GetText(Color? color)
	{
		if (color == null)
			return null;
		
		return GetText(color.Value.ToArgb());
	}

	public static String GetText(Int32? color)
	{
		if (color == null)
			return null;

		return $"#{color:X8}";
	}
}
