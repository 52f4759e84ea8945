namespace SelroLia.DOCs.Common.Helpers
{
	public static class IntHelper
	{
		/// <summary>
		/// The value kept within min..max: below min gives min, above max gives max.
		/// </summary>
		public static int Clamp(this int value, int min, int max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}
	}
}
