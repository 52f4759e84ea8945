/*
 * Export request that adds synchronization switches to ExportMessage. Five bool properties map
 * onto bits of a separate SyncDataOptions flags value, handled by private helpers of this class,
 * since the base class helpers are private and take the other enum. The sync members use orders
 * from 100 up, which places them after every base member.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class SyncDataExportMessage : ExportMessage
	{
		/// <summary>
		/// Kept apart from the base Options, so these bits never collide with the base option bits.
		/// </summary>
		[DataContract]
		[Flags]
		public enum SyncDataExportMessageOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			TransferMasterServer = 1,
			[EnumMember]
			SendVersionAndDates = 2,
			[EnumMember]
			SendMasterServer = 4,
			[EnumMember]
			VerifyLockState = 8,
			[EnumMember]
			UseMasterServerWhiteList = 16,
		}

		[DataMember(Order = 100, EmitDefaultValue = false)] public virtual SyncDataExportMessageOptions SyncDataOptions { get; set; }

		public bool TransferMasterServer
		{
			get { return GetOptionValue(SyncDataExportMessageOptions.TransferMasterServer); }
			set { SetOptionValue(SyncDataExportMessageOptions.TransferMasterServer, value); }
		}

		public bool SendVersionAndDates
		{
			get { return GetOptionValue(SyncDataExportMessageOptions.SendVersionAndDates); }
			set { SetOptionValue(SyncDataExportMessageOptions.SendVersionAndDates, value); }
		}

		public bool SendMasterServer
		{
			get { return GetOptionValue(SyncDataExportMessageOptions.SendMasterServer); }
			set { SetOptionValue(SyncDataExportMessageOptions.SendMasterServer, value); }
		}

		/// <summary>
		/// Both send modes start as None in a new message.
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)] public virtual SendAuthorsMode SendAuthors { get; set; } = SendAuthorsMode.None;

		[DataMember(Order = 102, EmitDefaultValue = false)] public virtual SendSignatureMode SendSignatures { get; set; } = SendSignatureMode.None;

		[DataMember(Order = 103, EmitDefaultValue = false)] public virtual int SendWithStage { get; set; }

		public bool VerifyLockState
		{
			get { return GetOptionValue(SyncDataExportMessageOptions.VerifyLockState); }
			set { SetOptionValue(SyncDataExportMessageOptions.VerifyLockState, value); }
		}

		public bool UseMasterServerWhiteList
		{
			get { return GetOptionValue(SyncDataExportMessageOptions.UseMasterServerWhiteList); }
			set { SetOptionValue(SyncDataExportMessageOptions.UseMasterServerWhiteList, value); }
		}

		[DataMember(Order = 104, EmitDefaultValue = false)] public virtual IReadOnlyCollection<SyncMasterServerReferenceMessage> MasterServerReferences { get; set; }

		/// <summary>
		/// Works the same way as the base class check. For example, with SyncDataOptions 10
		/// (SendVersionAndDates and VerifyLockState), 10 &amp; 8 is 8, so VerifyLockState is true.
		/// </summary>
		private bool GetOptionValue(SyncDataExportMessageOptions option)
		{
			return (SyncDataOptions & option) == option;
		}

		/// <summary>
		/// Clearing SendVersionAndDates from 10 gives 10 &amp; ~2 = 8, so VerifyLockState stays
		/// set.
		/// </summary>
		private void SetOptionValue(SyncDataExportMessageOptions option, bool value)
		{
			if (value)
			{
				SyncDataOptions |= option;
			}
			else
			{
				SyncDataOptions &= ~option;
			}
		}
	}
}
