/*
 * Groups the profiled queries of one named request with its timing, server type, method name and
 * reference info; instances of this type are what DatabaseProfiler.Enqueue accepts and passes on
 * to the registered services.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Profiler;

namespace SelroLia.DOCs.Database.Profiler
{
	[DataContract]
	public class RequestInfo
	{
		public RequestInfo(string name, int clientViewId)
		{
			Name = name;
			ClientViewId = clientViewId;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ClientViewId { get; set; }

		/// <summary>
		/// Defaults to the local time at which the object is constructed, not the time at which it
		/// is enqueued.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual DateTime StartTime { get; set; } = DateTime.Now;

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual DateTime EndTime { get; set; }

		/// <summary>
		/// Queries added through this collection's Add or AddRange skip blank or secret entries, so
		/// those never appear here.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual QueriesInfoCollection<QueryInfo> Queries { get; set; } = new QueriesInfoCollection<QueryInfo>();

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual DatabaseServerType DatabaseServerType { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual ServerReferenceInfo ReferenceInfo { get; set; } = new ServerReferenceInfo();

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string MethodName { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual string RequestId { get; set; }

		public bool IsEmpty
		{
			get
			{
				// A null Queries and a collection with no items both count as empty.
				QueriesInfoCollection<QueryInfo> queries = Queries;
				if (queries == null)
					return true;
				return !queries.Any();
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
