/*
 * Exposes the subordinate-id lookup to macros under two names, one per Info language entry, both
 * delegating to the same context method.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Macros;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Changes;
using SelroLia.DOCs.Model.References.Comments;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentMacroProvider : MacroProvider
	{
		public AssignmentMacroProvider(AssignmentMacroContext context) : base( context )
		{
		}

		public new AssignmentMacroContext Context => base.Context as AssignmentMacroContext;

		[Info( Language.EN, "GetSubordinateIds ()", EndsWithSemicolon = true )]
		public List<int> GetSubordinateIds()
		{
			return this.Context.GetSubordinateIdsCore();
		}

		/// <summary>
		/// The Key ties this RU entry to GetSubordinateIds, so both names act as one macro function
		/// and return the same list.
		/// </summary>
		[Info( Language.RU, "ПолучитьИдентификаторыПодчинённых ()", EndsWithSemicolon = true, Key = nameof( GetSubordinateIds ) )]
		public List<int> ПолучитьИдентификаторыПодчинённых()
		{
			return this.Context.GetSubordinateIdsCore();
		}
	}
}
