namespace SelroLia.DOCs.Common
{
	internal static class PreprocessorConsts
	{
		/// <summary>
		/// Separate the parameters of a directive line.
		/// </summary>
		internal static readonly char[] Separators = { ' ', '\t' };
	}
}
