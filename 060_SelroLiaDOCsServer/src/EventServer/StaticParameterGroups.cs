using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.EventServer
{
	/// <summary>
	/// System references whose changes are passed on to the event server, which keeps them loaded
	/// whole (static references of the object model: the system groups whose reference factories
	/// are static, and the event server refreshes them on change).
	/// </summary>
	internal static class StaticParameterGroups
	{
		private static readonly HashSet<Guid> _groups = new HashSet<Guid>
		{
			SystemParameterGroups.Users,
			SystemParameterGroups.Folders,
			SystemParameterGroups.Calendar,
			SystemParameterGroups.Credentials,
			SystemParameterGroups.Macros,
			SystemParameterGroups.Reports,
			SystemParameterGroups.CachingFileServers,
			SystemParameterGroups.StructureTypes,
			SystemParameterGroups.ProductOptions,
			SystemParameterGroups.RevisionNamingRules,
			SystemParameterGroups.ProcedureDialogs,
		};

		public static bool Contains(Guid guid)
		{
			return _groups.Contains(guid);
		}
	}
}
