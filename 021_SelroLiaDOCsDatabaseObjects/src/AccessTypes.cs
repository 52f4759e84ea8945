using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Stored numbers the access queries compare with. The type column of AccessGroups and the
	/// AccessTypeID column of xAccessRights both hold <see cref="AccessTypeID"/> values; the two
	/// link bits are those of a parameter group's CheckAccess mode (see AccessRightsHelper).
	/// </summary>
	public static class AccessTypes
	{
		/// <summary>
		/// Rights of one user on objects (the type of temporary per-user groups).
		/// </summary>
		public const int UserAccess = (int)AccessTypeID.Object;

		/// <summary>
		/// Read rights on objects; a search for them also matches <see cref="ViewerInstance"/>.
		/// </summary>
		public const int ViewerAccess = (int)AccessTypeID.Object;

		/// <summary>
		/// Object rights reached through a linked object.
		/// </summary>
		public const int ViewerInstance = (int)AccessTypeID.LinkedObjects;

		/// <summary>
		/// System-wide (administrative) rights.
		/// </summary>
		public const int SuperUser = (int)AccessTypeID.System;

		/// <summary>
		/// Objects of the master group take rights from the linked slave objects (A to B).
		/// </summary>
		public const int WithSlaveGroup = (int)Common.AccessRightsMode.FromAtoB;

		/// <summary>
		/// Slave objects take rights from their master objects (B to A).
		/// </summary>
		public const int WithMasterGroup = (int)Common.AccessRightsMode.FromBtoA;

		public static class Identifications
		{
			/// <summary>
			/// Rights that the author (owner) of an object holds on it.
			/// </summary>
			public const int ObjectCreator = (int)AccessTypeID.Owner;
		}
	}
}
