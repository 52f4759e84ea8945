/*
 * A list of sort fields, each naming a link, a group, a parameter and a direction, that serializes
 * as a plain collection. A negative ParameterId stands for a system field rather than a user
 * parameter. ToString on both levels builds a readable description such as "Group7.Parameter15"
 * followed by the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
	[CollectionDataContract]
	public class Sorting : List<Sorting.SortField>
	{
		[DataContract]
		public class SortField
		{
			public SortField()
			{
				this.Order = SortOrder.Unspecified;
			}

			[DataMember( Order = 1, EmitDefaultValue = false )]
			public virtual int LinkId { get; set; }

			[DataMember( Order = 2, EmitDefaultValue = false )]
			public virtual int GroupId { get; set; }

			[DataMember( Order = 3, EmitDefaultValue = false )]
			public virtual int ParameterId { get; set; }

			[DataMember( Order = 4, EmitDefaultValue = false )]
			public virtual SortOrder Order { get; set; }

			public SystemFields SystemField
			{
				// Negates the id to get the enum value, so ParameterId -5 gives SystemFields 5;
				// non-system fields give 0.
				get { return IsSystem ? (SystemFields)(-this.ParameterId) : 0; }
			}

			public bool IsSystem
			{
				get { return this.ParameterId < 0; }
			}

			public override string ToString()
			{
				string field = this.IsSystem ? this.SystemField.EnumToString() : "Parameter" + this.ParameterId;

				if (this.LinkId > 0)
					return string.Format( "Link{0}.Group{1}.{2} {3}", this.LinkId, this.GroupId, field, Order );
				else
					return string.Format( "Group{0}.{1} {2}", this.GroupId, field, Order );
			}
		}

		public Sorting()
		{
		}

		public Sorting(int capacity) : base(capacity)
		{
		}

		/// <summary>
		/// Not a data member, and a collection data contract carries only the items, so this flag
		/// is lost in data-contract transfer.
		/// </summary>
		public bool SortByLevel { get; set; }

		public bool ContainsField( int linkId, int referenceId )
		{
			return Enumerable.Any( this,
					field => field.LinkId == linkId && field.GroupId == referenceId );
		}

		public override string ToString()
		{
			return String.Join( "; ", this.Select( sf => sf.ToString() ) );
		}
	}
}
