/*
 * Holds, for one joined link group, the join, the owner and link groups, the direction and load
 * flags, and the read actions that fill the link's columns.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal sealed class JoinLinkGroupInfo
	{
		public JoinLinkGroupInfo(Join join, ParameterGroup ownerGroup, bool ownerGroupIsMaster, ReadActionGroup readActions, ParameterGroup linkGroup, ParameterGroup linkReferenceGroup, bool loadObjects, bool checkVersion)
		{
			Join = join;
			OwnerGroup = ownerGroup;
			OwnerGroupIsMaster = ownerGroupIsMaster;
			// Read actions are the only required argument; a null value throws, while the other
			// arguments may be null.
			ReadActions = readActions ?? throw new ArgumentNullException(nameof(readActions));
			LinkGroup = linkGroup;
			LinkReferenceGroup = linkReferenceGroup;
			LoadObjects = loadObjects;
			CheckVersion = checkVersion;
		}

		public Join Join { get; }

		public ParameterGroup OwnerGroup { get; }

		public bool OwnerGroupIsMaster { get; }

		public ReadActionGroup ReadActions { get; }

		public ParameterGroup LinkGroup { get; }

		public ParameterGroup LinkReferenceGroup { get; }

		public bool LoadObjects { get; }

		public bool CheckVersion { get; }

		/// <summary>
		/// The only settable member; it can be assigned after construction, separately from
		/// ReadActions.
		/// </summary>
		public ReadActionGroup LinkReadAction { get; set; }
	}
}
