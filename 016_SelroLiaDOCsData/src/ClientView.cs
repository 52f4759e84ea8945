/*
 * Holds one client session record, keyed by a PrimaryKey built from an integer id, with the user,
 * host, visit count and last visit time, for data-contract transfer. Both constructors set
 * LastVisit to DateTime.MinValue. The longer one also fills the user, host and visit fields, while
 * names, working folder and the administrator flag stay unset.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ClientView
	{
		public ClientView(int id)
		{
			this.Key = new PrimaryKey( id );
			this.LastVisit = DateTime.MinValue;
		}

		public ClientView(int id, int userId, string hostName, int hostId, int visits)
		{
			this.UserId = userId;
			this.Key = new PrimaryKey( id );
			this.HostName = hostName;
			this.HostId = hostId;
			this.Visits = visits;
			this.LastVisit = DateTime.MinValue;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual PrimaryKey Key { get; protected set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual Int32 UserId { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual String Name { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual String UserName { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual String HostName { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual String WorkingFolder { get; set; }

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual Boolean IsAdminstrator { get; set; }

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual Int32 Visits { get; set; }

		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual DateTime LastVisit { get; set; }

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual Int32 HostId { get; set; }
	}
}
