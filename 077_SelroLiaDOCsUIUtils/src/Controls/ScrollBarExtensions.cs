/*
 * Sets a scroll bar's thumb to cover a given fraction of its track.
 */
using System;
using System.Windows.Controls.Primitives;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public static class ScrollBarExtensions
	{
		public static void Disable(this ScrollBar scrollBar)
		{
			scrollBar.ViewportSizeValue(1);
		}

		public static void ViewportSizeValue(this ScrollBar scrollBar, double value)
		{
			if (value >= 1.0)
			{
				scrollBar.Maximum = 0.0;
			}
			else
			{
				if (value < 0.0)
				{
					throw new ArgumentOutOfRangeException();
				}

				scrollBar.Maximum = 1.0;
				// With Minimum 0 and Maximum 1 the thumb fraction is
				// ViewportSize/(1+ViewportSize); e.g. 0.25 gives 1/3, and (1/3)/(4/3) = 0.25.
				scrollBar.ViewportSize = value / (1.0 - value);
			}
		}
	}
}
