/*
 * Returns an element's rendered width and height, or the far corner of a plain visual's content.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public static class VisualExtensions
	{
		public static Vector GetActualBounds(this Visual reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));
			if (reference is FrameworkElement element)
			{
				return new Vector(element.ActualWidth, element.ActualHeight);
			}

			// Right and Bottom include the offset, e.g. bounds starting at x 10 with width 40 give
			// 50.
			Rect bounds = VisualTreeHelper.GetDescendantBounds(reference);

			return new Vector(bounds.Right, bounds.Bottom);
		}

	}
}
