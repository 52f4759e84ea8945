/*
 * A discovery request, and the base of NotifyMessage, which KnownType allows in its place.
 * ServiceName is always matched; a non-null ServerName narrows replies to that machine, then to
 * InstanceName, or to Port when InstanceName is null.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Discovery
{
	[DataContract]
	[KnownType(typeof(NotifyMessage))]
	public class SearchMessage
	{
		#region Конструкторы

		/// <summary>
		/// Parameterless constructor for serializers that create the object before filling its
		/// members.
		/// </summary>
		public SearchMessage()
		{
		}

		public SearchMessage(string serviceName) : this()
		{
			ServiceName = serviceName;
		}

		public SearchMessage(string serviceName, string serverName, string instanceName, int port) : this()
		{
			ServiceName = serviceName;
			ServerName = serverName;
			InstanceName = instanceName;
			Port = port;
		}

		#endregion

		#region Свойства

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string ServiceName { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string ServerName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string InstanceName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int Port { get; set; }

		#endregion
	}
}
