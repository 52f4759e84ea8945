/*
 * Bounds for registered port numbers and an inclusive check against them.
 */
namespace SelroLia.DOCs.Common.Helpers
{
	public static class PortNumberValidator
	{
		// NOTE: https://stackoverflow.com/questions/5816850/any-obvious-difference-between-these-3-ranges-of-port-numbers
		public static readonly int MinPortNumber = 1024;
		public static readonly int MaxPortNumber = 49151; // NOTE: IANA registered port (1024 - 49151)

		public static bool CheckPortInRangeOfPossibleValues(int port)
		{
			// Both ends inclusive: 1024 and 49151 pass, 80 and 49152 fail.
			return port >= MinPortNumber && port <= MaxPortNumber;
		}
	}
}
