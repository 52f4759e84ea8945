/*
 * Pairs a client's ClientView with a count and the licenses it holds, for data-contract transfer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Информация о подключении клиента
	/// </summary>
	[DataContract]
	public class ConnectionInfo
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public ConnectionInfo()
		{

		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ClientView ClientView { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Int32 Count { get; set; }

		/// <summary>
		/// Held as a set, so a license added twice is kept once, going by LicenseId's equality.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual HashSet<LicenseId> Licenses { get; set; }
	}
}
