/*
 * Links one license to the users assigned to it, both as integer ids and as GUIDs, for
 * data-contract transfer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class LicenseUsers
	{
		public LicenseUsers()
		{
			this.Users = new List<Int32>();
			this.UserGuidsForSerialization = new List<Guid>();
		}

		/// <summary>
		/// Stores the passed lists themselves rather than copies, so later changes the caller makes
		/// to them show here; null lists stay null.
		/// </summary>
		public LicenseUsers(LicenseId license, List<int> users, List<Guid> userGuidsForExchange)
		{
			this.License = license;
			this.Users = users;
			this.UserGuidsForSerialization = userGuidsForExchange;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual LicenseId License { get; set; }
		
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual List<int> Users { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public virtual List<Guid> UserGuidsForSerialization { get; set; }
	}
}
