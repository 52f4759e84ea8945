/*
 * Reserved link keys for built-in relations, counting down from int.MaxValue - 1; IsLinkLoaded
 * takes Parents, for instance.
 */
namespace SelroLia.DOCs.Model.Entities
{
	internal static class LinkEntityKeys
	{
		public const int Parents = int.MaxValue - 1;
		public const int Children = int.MaxValue - 2;
		public const int Master = int.MaxValue - 3;
		public const int HasChildren = int.MaxValue - 4;

		public const int Applicability = int.MaxValue - 5;
		public const int StartProduct = int.MaxValue - 6;
		public const int EndProduct = int.MaxValue - 7;
	}
}
