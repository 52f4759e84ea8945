/*
 * Holds plugin data types: a plugin id with its client-side assembly bytes, a plugin notification
 * payload, and a plain success flag with a reason.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data.Plugins
{
	[DataContract]
	public class PluginInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual byte[] ClientSideAssembly { get; set; }

		/// <summary>
		/// Hashes on Id alone, so two instances with the same Id hash alike whatever their assembly
		/// bytes.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

	[DataContract]
	public class PluginNotificationData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Plugin { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Data { get; set; }
	}

	public class PluginResult
	{
		public bool Success { get; set; }

		public string Reason { get; set; }
	}
}
