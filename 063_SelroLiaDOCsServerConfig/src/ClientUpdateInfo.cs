/*
 * Data contract that carries a package path for a given application id and platform.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.ServerConfig
{
	[Serializable]
	[DataContract]
	public class ClientUpdateInfo
	{
		public ClientUpdateInfo()
		{
		}

		/// <summary>
		/// Fills all three members at once; the parameterless constructor leaves them null.
		/// </summary>
		public ClientUpdateInfo(string applicationId, string platform, string packagePath)
		{
			AppId = applicationId;
			Platform = platform;
			Path = packagePath;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string AppId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Platform { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Path { get; set; }
	}
}
