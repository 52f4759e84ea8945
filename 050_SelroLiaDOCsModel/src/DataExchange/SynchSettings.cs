/*
 * Option sets for synchronization export and import. Export options add author, signature,
 * version, stage and master-server choices to ExportOptions. Import options carry the master
 * server identity and the check-in and unlock choices. Each master-server reference entry pairs a
 * filter with its main reference.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.DataExchange.Settings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.DataExchange
{
	internal sealed class SyncDataExportOptions : ExportOptions
	{
		/// <summary>
		/// Authors and signatures default to being sent in the first version, and the master-server
		/// white list is on by default; the other flags start false and SendWithStage starts null.
		/// </summary>
		public SendAuthorsMode SendAuthors { get; set; } = SendAuthorsMode.InFirstVersion;
		public SendSignatureMode SendSignatures { get; set; } = SendSignatureMode.InFirstVersion;
		public bool UseMasterServerWhiteList { get; set; } = true;
		public bool TransferMasterServer { get; set; }
		public bool SendVersionAndDates { get; set; }
		public bool SendMasterServer { get; set; }
		public Stage SendWithStage { get; set; }
		public bool VerifyLockState { get; set; }

		public IReadOnlyCollection<SyncMasterServerReferenceOptions> MasterServerReferences { get; set; }
	}

    internal sealed class SyncMasterServerReferenceOptions
    {
        internal SyncMasterServerReferenceOptions( Filter filter )
        {
            Filter = filter ?? throw new ArgumentNullException(nameof(filter));
            // A filter without a main reference is refused with an ArgumentException whose message
            // is just the name Reference.
            Reference = filter.MainReference ?? throw new ArgumentException( nameof( Reference ) );
        }

        public ReferenceInfo Reference { get; }
        public Filter Filter { get; }
        public override string ToString()
        {
            return Reference.ToString();
        }
    }

	internal sealed class SyncDataImportOptions : ImportOptions
	{
		public bool UseMasterServerWhiteList { get; set; } = true;
		public Guid MasterServer { get; set; }
		public string MasterServerDescription { get; set; }

		/// <summary>
		/// On import, master-server references are plain Guids rather than the filter entries used
		/// on export.
		/// </summary>
		public IReadOnlyCollection<Guid> MasterServerReferences { get; set; }

		public bool AutoCheckIn { get; set; }
		public string CheckInComment { get; set; }
		public bool SendVersionAndDates { get; set; }

		public bool AutoUnlock { get; set; }
	}
}
