/*
 * Serializable result that maps each ObjectKey to a DateTime, filled through Add.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SetObjectsStageResult
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual Dictionary<ObjectKey, DateTime> Values
		{
			get;
			set;
		}
		= new Dictionary<ObjectKey, DateTime>();

		/// <summary>
		/// Uses the indexer, so adding a key already present replaces its earlier date instead of
		/// throwing.
		/// </summary>
		public void Add( ObjectKey objectKey, DateTime stageDateUpdate )
		{
			Values[ objectKey ] = stageDateUpdate;
		}
	}
}
