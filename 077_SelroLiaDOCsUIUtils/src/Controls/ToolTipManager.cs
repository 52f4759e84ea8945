/*
 * Builds tooltip content for WPF elements and DevExpress bar items. CreateToolTip turns a caption,
 * an optional description and an optional key gesture into a Span, and ToolTipItem pairs that text
 * with an optional IconShell. CreateSuperTip wraps the text in a SuperTip, picking between two
 * BarStyles.xaml templates depending on whether an icon is given. SetToolTip and GenerateToolTip
 * turn strings, inlines and ToolTipItem values into wrapping TextBlocks or a templated Grid, then
 * shorten the initial show delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public sealed class ToolTipItem
	{
		public ToolTipItem(IconShell icon, Inline text)
		{
			Icon = icon;
			Text = text;
		}

		public IconShell Icon { get; }

		public Inline Text { get; }

		/// <summary>
		/// Null when Text is null.
		/// </summary>
		public override string ToString() => Text?.GetText();
	}

	public static class ToolTipManager
	{
		/// <summary>
		/// The enum name, such as OemPlus, is replaced wherever it appears in the gesture's display
		/// string, so the shortcut shows the symbol instead.
		/// </summary>
		private static readonly Dictionary<Key, string> ReplaceKeyNameDictionary = new Dictionary<Key, string>
		{
			{ Key.OemPlus, "+" },
			{ Key.OemMinus, "-" },
		};

		public static Span CreateToolTip(string caption, string description = null, KeyGesture keyGesture = null,
			string fontFamily = "Segoe UI", double fontSize = 12)
		{
			if (caption == null)
				throw new ArgumentNullException(nameof(caption));

			var tip = new Span
			{
				FontFamily = new FontFamily(fontFamily),
				FontSize = fontSize,
			};

			string str = caption;

			// A gesture with Key.None adds no suffix; otherwise the shortcut is appended in
			// parentheses, e.g. caption "Save" with Ctrl+S gives "Save (Ctrl+S)".
			if (keyGesture != null && keyGesture.Key != Key.None)
			{
				string shortutKey = keyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

				if (ReplaceKeyNameDictionary.TryGetValue(keyGesture.Key, out string replacedKey))
					shortutKey = shortutKey.Replace(keyGesture.Key.ToString(), replacedKey);

				str += " (" + shortutKey + ")";
			}

			// Caption and shortcut go in first through AddBoldText; a non-empty description
			// follows after a line break.
			tip.AddBoldText(str);

			if (!string.IsNullOrEmpty(description))
				tip.AddLineBreak().AddText(description);

			return tip;
		}

		public static ToolTipItem CreateToolTip(IconShell icon, string caption, string description = null,
			KeyGesture keyGesture = null, string fontFamily = "Segoe UI", double fontSize = 12)
		{
			var tip = CreateToolTip(caption, description, keyGesture, fontFamily, fontSize);
			return new ToolTipItem(icon, tip);
		}

		public static SuperTip CreateSuperTip(ToolTipItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			return CreateSuperTip(item.Icon, item.Text);
		}

		public static SuperTip CreateSuperTip(IconShell icon, string caption, string description = null,
			KeyGesture keyGesture = null, string fontFamily = "Segoe UI", double fontSize = 12)
		{
			return CreateSuperTip(icon, CreateToolTip(caption, description, keyGesture, fontFamily, fontSize));
		}

		public static SuperTip CreateSuperTip(IconShell icon, Inline text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			// The template receives Text as a list holding the one inline.
			var lines = new List<Inline>();
			{

				if (text != null)
					lines.Add(text.Copy());
			}

			var tip = new SuperTip();

			// With an icon the content carries Icon and Text for ToolTipDataTemplate; without one
			// it carries only Text for ToolTipTextTemplate.
			if (icon != null)
			{
				DataTemplate template = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Utils;component/Controls/BarStyles.xaml", "ToolTipDataTemplate");
				tip.Items.Add(new SuperTipItem
				{
					ContentTemplate = template,
					Content = new
					{
						Icon = icon,
						Text = lines
					}
				});
			}
			else
			{
				DataTemplate template = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Utils;component/Controls/BarStyles.xaml", "ToolTipTextTemplate");
				tip.Items.Add(new SuperTipItem
				{
					ContentTemplate = template,
					Content = new
					{
						Text = lines
					}
				});
			}

			return tip;
		}
		public static SuperTip GenerateConfigurationSuperTip(object ConfigurationSupertTipItem)
		{
			// This template path names a different assembly component than the BarStyles.xaml
			// templates used elsewhere in this class.
			DataTemplate template = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Client;component/Views/Templates/ConfigurationInfoTemplate.xaml", "ToolTipConfigurationTemplate");
			return new SuperTip()
			{
				Items =
						{
							new SuperTipItem
							{
								ContentTemplate = template,
								Content = ConfigurationSupertTipItem
							},
						}
			};
		}
		public static void SetToolTip(this FrameworkElement element, object toolTip)
		{
			element.ToolTip = GenerateToolTip(toolTip);
			SetToolTipSettings(element);
		}

		public static void SetToolTip(this FrameworkContentElement element, object toolTip)
		{
			element.ToolTip = GenerateToolTip(toolTip);
			SetToolTipSettings(element);
		}

		/// <summary>
		/// Strings, Inline and ToolTipItem values are wrapped; other objects are returned unchanged
		/// unless toStringMode is set, in which case their ToString text is wrapped. The wrappers
		/// return null for blank text, so a whitespace-only string yields no tooltip.
		/// </summary>
		public static object GenerateToolTip(object toolTip, bool toStringMode = false)
		{
			if (toolTip == null)
				return null;

			if (toolTip is string)
				return GenerateToolTipWrapper(toolTip as string);

			if (toolTip is Inline)
				return GenerateToolTipWrapper(toolTip as Inline);

			if (toolTip is ToolTipItem)
				return GenerateToolTipWrapper(toolTip as ToolTipItem);

			if (toStringMode)
				return GenerateToolTipWrapper(toolTip.ToString());

			return toolTip;
		}

		private static void SetToolTipSettings(DependencyObject element)
		{
			// The delay is in milliseconds.
			ToolTipService.SetInitialShowDelay(element, 25);
		}

		private static TextBlock GenerateToolTipBlock()
		{
			// Shared layout for text tooltips: text wraps at a width of 450 units, with a 4-unit
			// margin and a 15-unit line height.
			return new TextBlock
			{
				FontWeight = FontWeights.Normal,
				FontStretch = FontStretches.Normal,
				FontStyle = FontStyles.Normal,
				TextAlignment = TextAlignment.Left,
				TextTrimming = TextTrimming.None,
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(4),
				LineHeight = 15,
				MaxWidth = 450,
			};
		}

		private static TextBlock GenerateToolTipWrapper(string toolTip)
		{
			// Whitespace-only input becomes null. Otherwise only spaces, CR and LF are trimmed
			// from both ends, so tabs stay; e.g. "  Open\r\n" becomes "Open".
			string str = string.IsNullOrWhiteSpace(toolTip) ? null : toolTip.Trim(' ', '\r', '\n');

			if (string.IsNullOrEmpty(str))
				return null;

			TextBlock element = GenerateToolTipBlock();
			element.Text = str;
			return element;
		}

		private static TextBlock GenerateToolTipWrapper(Inline toolTip)
		{
			// Blank inline text yields null rather than an empty tooltip.
			if (string.IsNullOrWhiteSpace(toolTip.GetText()))
				return null;

			TextBlock element = GenerateToolTipBlock();
			element.Inlines.Add(toolTip.Copy());
			return element;
		}

		private static object GenerateToolTipWrapper(ToolTipItem toolTip)
		{
			// An item without an icon falls back to the plain inline wrapper.
			if (toolTip.Icon == null)
				return GenerateToolTipWrapper(toolTip.Text);

			DataTemplate template = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Utils;component/Controls/BarStyles.xaml", "ToolTipDataTemplate");
			var lines = new List<Inline>();

			if (toolTip.Text != null)
				lines.Add(toolTip.Text.Copy());

			// The template's root is cast to Grid, and its bindings read Icon and Text from the
			// anonymous DataContext.
			Grid element = (Grid)template.LoadContent();
			element.DataContext = new
			{
				toolTip.Icon,
				Text = lines
			};

			return element;
		}
	}
}
