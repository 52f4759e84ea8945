/*
 * Pairs a legacy parameter group with a database parameter group, stored as plain public fields
 * without checks.
 */
using System;

namespace SelroLia.DOCs.Converter
{
	public class CompareGroup
	{
		public GroupDocs11 OldGroup;
		public SelroLia.DOCs.Data.ParameterGroup NewGroup;
		public CompareGroup(GroupDocs11 oldGroup, SelroLia.DOCs.Data.ParameterGroup newGroup)
		{
			OldGroup = oldGroup;
			NewGroup = newGroup;
		}
	}
}
