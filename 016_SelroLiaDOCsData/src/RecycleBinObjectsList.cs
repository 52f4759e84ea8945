/*
 * Serializable set of object ids that belong to one reference id, marked for both data contract
 * and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[Serializable]
	[DataContract]
	public class RecycleBinObjectsList
	{
		public RecycleBinObjectsList( int referenceId )
		{
			ReferenceId = referenceId;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ReferenceId
		{
			get;
			set;
		}

		/// <summary>
		/// A HashSet, so each object id appears once per reference however often it is added.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual HashSet<int> Items
		{
			get;
			set;
		}
		= new HashSet<int>();
	}
}
