/*
 * Two data-contract enums for update logging: event kinds run from -1 (FakeType) to 6
 * (InstallFailure), and results set Success at 0.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
	[DataContract]
	public enum UpdatesLogEventType
	{
		[EnumMember]
		FakeType = -1,
		[EnumMember]
		Undefined = 0,
		[EnumMember]
		UpdateStart = 1,
		[EnumMember]
		UpdateFinish = 2,
		[EnumMember]
		CreateStart = 3,
		[EnumMember]
		CreateFinish = 4,
		[EnumMember]
		Uninstall = 5,
		[EnumMember]
		InstallFailure = 6,
	}

	[DataContract]
	public enum UpdatesLogEventResult
	{
		/// <summary>
		/// Both failure results are below zero.
		/// </summary>
		[EnumMember]
		RestoreError = -2,
		[EnumMember]
		Error = -1,
		[EnumMember]
		Success = 0,
	}
}
