using System;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Text pieces of the console tools' output.
	/// </summary>
	public static class ConsoleHelper
	{
		/// <summary>
		/// A bar of width cells, the share stepNumber of stepsCount filled: format gets the filled
		/// cells as {0} and the empty ones as {1} ("[{0}{1}]" with 3 of 6 in 10 cells gives
		/// "[■■■■■     ]"). No steps count as none done.
		/// </summary>
		public static string CreateProgressBar(int stepNumber, int stepsCount, int width, string format, char filledChar, char emptyChar)
		{
			int filled = stepsCount > 0 ? (int)Math.Round((double)stepNumber * width / stepsCount) : 0;
			filled = Math.Max(0, Math.Min(width, filled));

			return string.Format(format, new string(filledChar, filled), new string(emptyChar, width - filled));
		}
	}
}
