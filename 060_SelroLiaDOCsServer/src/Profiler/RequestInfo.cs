/*
 * Profiler record of one named client request. It holds the client view id, start and end times,
 * the database server type and the queries run, which are filtered as they are added.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Server.Profiler;

namespace SelroLia.DOCs.Server.Profiler
{
	[DataContract]
	public class RequestInfo
	{
		#region Ctor
		public RequestInfo( string name, int clientViewId )
		{
			// The start time is taken in local time when the object is created, and EndTime stays
			// at its default until someone sets it.
			StartTime = DateTime.Now;

			Name = name;
			ClientViewId = clientViewId;
			// Starts with an empty filtering collection, so IsEmpty stays true until a query that
			// is neither empty nor secret is added.
			Queries = new QueriesInfoCollection<QueryInfo>();
		}
		#endregion

		#region Properties
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual string Name { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int ClientViewId { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual DateTime StartTime { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual DateTime EndTime { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual QueriesInfoCollection<QueryInfo> Queries { get; set; }

		/// <summary>
		/// ProfilerService.OnRequestComplete discards requests for which this is true, so a request
		/// with no queries is never queued.
		/// </summary>
		public bool IsEmpty { get { return Queries.IsNullOrEmpty(); } }
		#endregion

		#region Methods
		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual DatabaseServerType DatabaseServerType { get; set; }

		public override string ToString()
		{
			return Name;
		}
		#endregion
	}
}
