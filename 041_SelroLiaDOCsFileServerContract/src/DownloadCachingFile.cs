/*
 * Request body passed to CachingFileClient.DownloadFile for a single file. It has the same seven
 * members in the same order as CachingFilePropertiesRequest. Id, Version and Storage name the
 * file, RealServer and FileName go with them, and AuthToken and FileServerAuthToken are kept
 * apart. Members at 0 or null are skipped when serialized.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class DownloadCachingFile
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string Storage { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string RealServer { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string FileName { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual FileAuthToken AuthToken { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual FileAuthToken FileServerAuthToken { get; set; }
	}
}
