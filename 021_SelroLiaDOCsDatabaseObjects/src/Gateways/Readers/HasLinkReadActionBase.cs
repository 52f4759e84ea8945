/*
 * Base for link-presence readers; builds their column names from a prefix, a swap marker and the
 * relation key's id.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;

	internal abstract class HasLinkReadActionBase : ReadAction
	{
		public const string HasLinkPrefix = "HasLink_";

		public HasLinkReadActionBase(int index) : base(index)
		{
		}

		protected static string GetColumnName(ParameterGroup relationGroup, bool swapped)
		{
			// For example, key id 12 gives "HasLink_12", or "HasLink_-12" when swapped; a key that
			// is not a PrimaryKey throws InvalidCastException.
			return string.Format("{0}{1}{2}", HasLinkPrefix, swapped ? "-" : string.Empty, ((PrimaryKey)relationGroup.Key).Id);
		}
	}
}
