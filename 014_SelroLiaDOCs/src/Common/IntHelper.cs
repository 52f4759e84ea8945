namespace SelroLia.DOCs.Common
{
	public static class IntHelper
	{
		/// <summary>
		/// The value limited to the range from min to max, both included.
		/// </summary>
		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
				return min;

			return value > max ? max : value;
		}
	}
}
