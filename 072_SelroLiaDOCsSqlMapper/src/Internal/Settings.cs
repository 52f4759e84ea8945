/*
 * Holds a single shared constant: a decimal scale of 10.
 */
namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal static class Settings
	{
		public const int DecimalScale = 10;
	}
}
