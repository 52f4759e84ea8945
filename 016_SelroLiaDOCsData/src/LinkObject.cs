/*
 * Reference data object with two client view ids, one for adding and one for deleting, and an
 * opaque context byte array. Zero ids and a null array are left out when serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class LinkObject : ReferenceDataObject
	{
		#region AddedClientViewId
		
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual int AddedClientViewId
		{
			get;
			set;
		}

		#endregion

		#region DeletedClientViewId
		
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual int DeletedClientViewId
		{
			get;
			set;
		}

		#endregion

		#region Context

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual byte[] Context
		{
			get;
			set;
		}

		#endregion

        public LinkObject()
		{
		}
	}
}
