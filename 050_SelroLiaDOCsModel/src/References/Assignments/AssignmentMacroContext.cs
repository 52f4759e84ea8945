/*
 * Gives macros the list of user ids subordinate to the connection's current user. It uses the
 * cached list of the owning assignment reference when one exists, and otherwise runs a fresh query
 * on the bare connection.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Messages;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Utils.ConflictObjects;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Common.Macros;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentMacroContext : MacroContext
	{
		public AssignmentMacroContext(ReferenceObject obj)
			: base( obj )
		{
		}

		public AssignmentMacroContext(ServerConnection connection)
			: base( connection )
		{
		}

		internal List<int> GetSubordinateIdsCore()
		{
			// A context built from a plain connection has no ReferenceObject, so it always takes
			// the uncached query path below.
			var refObj = ReferenceObject?.Reference as AssignmentReference;

			if( refObj != null )
				return refObj.UsersAssistance.SubordinateIds.ToList();

			return AssignmentUsersAssistance.GetSubordinateIds( Connection );
		}
	}
}
