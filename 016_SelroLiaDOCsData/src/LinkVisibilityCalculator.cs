/*
 * Merges a group's new link visibility with the one stored in the database. Equal values pass
 * through, None yields to the other side, and a stored Anywhere stays Anywhere. MasterOnly paired
 * with SlaveOnly, in either order, widens to Anywhere, and any other pair takes the new value.
 */
namespace SelroLia.DOCs.Data
{
	public static class LinkVisibilityCalculator
	{
		public static LinkVisibility RecalcLinkVisibility(LinkVisibility newGroupLinkVisibility, LinkVisibility databaseGroupLinkVisibility)
		{
			if (newGroupLinkVisibility == databaseGroupLinkVisibility)
				return newGroupLinkVisibility;

			LinkVisibility _result;

			if ((databaseGroupLinkVisibility == LinkVisibility.None) && (newGroupLinkVisibility != LinkVisibility.None))
				_result = newGroupLinkVisibility;
			else if ((newGroupLinkVisibility == LinkVisibility.None) && (databaseGroupLinkVisibility != LinkVisibility.None))
				_result = databaseGroupLinkVisibility;
			else if (databaseGroupLinkVisibility == LinkVisibility.Anywhere)
				_result = LinkVisibility.Anywhere;
			else if (((databaseGroupLinkVisibility == LinkVisibility.SlaveOnly) && (newGroupLinkVisibility == LinkVisibility.MasterOnly)) ||
					 ((databaseGroupLinkVisibility == LinkVisibility.MasterOnly) && (newGroupLinkVisibility == LinkVisibility.SlaveOnly)))
				_result = LinkVisibility.Anywhere;
			else
				_result = newGroupLinkVisibility;

			return _result;
		}
	}
}
