/*
 * Builds a fixed set of brushes for each DevExpress theme and keeps one container per theme in a
 * static set. Get resolves a theme name or theme, uses Office2019Colorful in place of null, and
 * builds the container once. The constructor applies the theme to a TextBox and a window
 * background panel, reads their brushes, and produces shifted variants for panels, containers,
 * alternate rows and context menus.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;

using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Themes
{
	internal class ThemeContainer
	{
		public static ThemeContainer Get(string themeName)
		{
			Theme theme = null;
			if (themeName != null)
				theme = Theme.FindTheme(themeName);
			return Get(theme);
		}

		public static ThemeContainer Get(Theme theme)
		{
			if (theme == null)
				theme = Theme.Office2019Colorful;

			// There is a first check without the lock, then a second check under _sync before
			// adding, so only one container is added per theme.
			var container = _containers.FirstOrDefault(c => c.Theme == theme);

			if (container == null)
			{
				lock (_sync)
				{
					container = _containers.FirstOrDefault(c => c.Theme == theme);
					if (container == null)
					{
						container = new ThemeContainer(theme);
						_containers.Add(container);
					}
				}
			}
			return container;
		}

		private ThemeContainer(Theme theme)
		{
			Theme = theme;

			// These controls are used only to read the brushes that the theme gives them.
			var textbox = new TextBox();
			ThemeManager.SetTheme(textbox, Theme);

			var background = new DevExpress.Xpf.Core.DXWindowBackgroundPanel();
			ThemeManager.SetTheme(background, Theme);

			var backgroundBrush = textbox.Background;
			var backgroundMainColor = GetMainColor(backgroundBrush);
			// The panel and container variants move each channel 8 and 17 steps toward the middle,
			// so a white background (255) becomes 247 and 238.
			var panelBackgroundBrush = CloneBrushWithMainColor(backgroundBrush, GetColorGradation(backgroundMainColor, 8));
			var containerBackgroundBrush = CloneBrushWithMainColor(backgroundBrush, GetColorGradation(backgroundMainColor, 17));


			var windowBackgroundBrush = background.Background;
			var windowBackgroundMainColor = GetMainColor(windowBackgroundBrush);
			var panelWindowBackgroundBrush = CloneBrushWithMainColor(windowBackgroundBrush, GetColorGradation(windowBackgroundMainColor, 8));
			var containerWindowBackgroundBrush = CloneBrushWithMainColor(windowBackgroundBrush, GetColorGradation(windowBackgroundMainColor, 17));

			var rowBrush = textbox.Background;
			var rowMainColor = GetMainColor(rowBrush);
			// Alternate rows shift the row color by 6. The two context-menu brushes below shift it
			// by 8 and 12 and are always solid.
			var alternativeRowBrush = CloneBrushWithMainColor(rowBrush, GetColorGradation(rowMainColor, 6));

			var textBrush = textbox.Foreground;

			var borderBrush = textbox.BorderBrush;

			var alternativeBrush = new SolidColorBrush(GetColorGradation(GetMainColor(textbox.Background), 8));
			var middleBrush = new SolidColorBrush(GetColorGradation(GetMainColor(textbox.Background), 12));

			// Every caller for this theme receives these same brush instances.
			_brushes = new Dictionary<ThemeResourceBrushKey, Brush>
			{
				{ ThemeResourceBrushKey.Background, CloneBrush(backgroundBrush) },
				{ ThemeResourceBrushKey.PanelBackground, panelBackgroundBrush },
				{ ThemeResourceBrushKey.ContainerBackground, containerBackgroundBrush },
				{ ThemeResourceBrushKey.WindowBackground, CloneBrush(windowBackgroundBrush) },
				{ ThemeResourceBrushKey.PanelWindowBackground, panelWindowBackgroundBrush },
				{ ThemeResourceBrushKey.ContainerWindowBackground, containerWindowBackgroundBrush },
				{ ThemeResourceBrushKey.Row, CloneBrush(rowBrush) },
				{ ThemeResourceBrushKey.AlternativeRow, alternativeRowBrush },
				{ ThemeResourceBrushKey.Foreground, CloneBrush(textBrush) },
				{ ThemeResourceBrushKey.Border, CloneBrush(borderBrush) },
				{ ThemeResourceBrushKey.AlternativeContextMenuBackground, alternativeBrush },
				{ ThemeResourceBrushKey.MiddleContextMenuBackground, middleBrush }
			};
		}

		private static Brush CloneBrush(Brush brush)
		{
			if (brush == null)
				return null;

			if (brush is SolidColorBrush solidColorBrush)
			{
				var color = solidColorBrush.Color;
				// Only RGB is copied, so the copy is fully opaque whatever the source's alpha was.
				// Other brush types are cloned whole.
				return new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
			}

			return brush.Clone();
		}

		private static Color GetMainColor(Brush brush)
		{
			if (brush is SolidColorBrush solidColorBrush)
				return solidColorBrush.Color;

			if (brush is GradientBrush gradientBrush)
			{
				// A gradient is represented by its first stop. A brush that is neither solid nor
				// gradient, or that has no stops, gives default(Color).
				var stop = gradientBrush.GradientStops.FirstOrDefault();
				if (stop != null)
					return stop.Color;
			}

			return default;
		}

		private static Brush CloneBrushWithMainColor(Brush brush, Color mainColor)
		{
			if (brush is GradientBrush gradientBrush)
			{
				var clone = gradientBrush.Clone();
				var stop = clone.GradientStops.FirstOrDefault();
				if (stop != null)
					stop.Color = mainColor;
				return clone;
			}
			else
			{
				// Any brush that is not a gradient, including image and drawing brushes, is
				// replaced by a solid brush of the given color.
				return new SolidColorBrush(mainColor);
			}
		}

		private static Color GetColorGradation(Color color, byte difference)
		{
			var r = GetColorGradation(color.R, difference);
			var g = GetColorGradation(color.G, difference);
			var b = GetColorGradation(color.B, difference);
			return Color.FromArgb(color.A, r, g, b);
		}

		private static byte GetColorGradation(byte color, byte difference)
		{
			// Dark channels are made lighter and light ones darker. With differences of up to 17
			// the result stays within byte range, for example 10 becomes 18 and 200 becomes 183.
			if (color < 128)
				return (byte)(color + difference);
			else
				return (byte)(color - difference);
		}

		public Theme Theme { get; }

		public IDictionary<ThemeResourceBrushKey, Brush> Brushes
		{
			get
			{
				return _brushes;
			}
		}

		private const byte PanelDifference = 0x8;
		private const byte MiddleDifference = 0xC;
		private const byte ContainerDifference = 0x11;

		private Dictionary<ThemeResourceBrushKey, Brush> _brushes;

		private static readonly HashSet<ThemeContainer> _containers = new HashSet<ThemeContainer>();
		private static readonly object _sync = new object();
	}
}
