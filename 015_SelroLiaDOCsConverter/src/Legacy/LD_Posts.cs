/*
 * Seeds the Posts legacy group. CreateDefaults inserts one LegacyGroup keyed by
 * OldGroupsGuid.Posts, then adds three parameter rows that point back to that group's PK, but only
 * when legacyParameters.Created is true. Both constructors only forward a DatabaseGateway or a
 * DatabaseSession to LegacyGroups.
 */
using System;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
	class LD_Posts : LegacyGroups
	{
		public LD_Posts(DatabaseGateway database) : base(database)
		{
		}

		public LD_Posts(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
		{
		}

		public override void CreateDefaults()
		{
			// This must run before the parameter inserts, because each of them reads POST.PK from
			// the group that Insert returns.
			LegacyGroup POST = Insert(new LegacyGroup(OldGroupsGuid.Posts, OldGroupsGuid.Posts, OldGroupsGuid.Posts, 0, SourceImport.auto));

			if (legacyParameters.Created)
			{
				legacyParameters.Insert(OldGroupsGuid.Posts, new Guid("E4C91184-6D23-4460-B133-E7314092E485"), new Guid("E4C91184-6D23-4460-B133-E7314092E485"), OldGroupsGuid.Posts, POST.PK, SourceImport.intoExisting, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Posts, new Guid("615BD22E-DC66-4CD2-A659-2188128733AC"), new Guid("615BD22E-DC66-4CD2-A659-2188128733AC"), OldGroupsGuid.Posts, POST.PK, SourceImport.auto, 0, 0);
				legacyParameters.Insert(OldGroupsGuid.Posts, new Guid("B824B90C-B7FE-42AA-831D-A84CC44BEF07"), new Guid("B824B90C-B7FE-42AA-831D-A84CC44BEF07"), OldGroupsGuid.Posts, POST.PK, SourceImport.auto, 0, 0);
			}
		}
	}
}
