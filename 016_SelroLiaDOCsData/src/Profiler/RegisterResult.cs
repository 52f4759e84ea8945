/*
 * Returned from a registration: a status, a client view id, the available client views, and the
 * parameter groups and parameters. The lists are null unless filled, and a null list is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Profiler
{
	[DataContract]
	public class RegisterResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RegisterStatus Status { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual System.Int32 ClientViewId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual List<ClientViewInfo> ClientViewNames { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual List<SimpleParameterGroup> ParameterGroups { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual List<SimpleParameter> Parameters { get; set; }
	}
}
