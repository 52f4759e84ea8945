/*
 * Named dialog page describing how and where a page is shown: type, assembly and class name,
 * panel, dialog and client use, hidden and web flags, and filter data. User and configuration
 * Guids live in private lists published as read-only views, with AccessType and
 * ConfigurationUseType stored beside them. Page content can be carried as bytes in Data or as an
 * XML string in XmlData. Because it implements IDataExchangeObjectWithIcon, GetIconImage can build
 * an image from Icon.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Dialogs;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeDialogPage : DataExchangeNameObject, IDataExchangeObjectWithIcon
    {
        private readonly List<Guid> _users = new List<Guid>();
        private readonly List<Guid> _configurations = new List<Guid>();

        internal DataExchangeDialogPage()
        {
            Users = _users.AsReadOnly();
            Configurations = _configurations.AsReadOnly();
        }

		public string Comment { get; internal set; }

		public int GroupId { get; internal set; }

		public int ClassId { get; internal set; }

		public DialogPageType Type { get; internal set; }

		public byte[] Icon { get; internal set; }

		public string Assembly { get; internal set; }

		public string ClassName { get; internal set; }

		public bool UsedInPanel { get; internal set; }

		public bool UsedInDialog { get; internal set; }

		public bool Hidden { get; internal set; }

		public DialogPageClient UsedInClient { get; internal set; }

		public int GeneratedForGroupId { get; internal set; }

		public string DialogType { get; internal set; }

		public bool IsWeb { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> Users { get; }

        public DialogPageAccessType AccessType { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> Configurations { get; }

        public ConfigurationUseType ConfigurationUseType { get; internal set; }

		public string FilterData { get; internal set; }

		// bin
		public byte[] Data { get; internal set; }

		// xml
		public string XmlData { get; internal set; }

        /// <summary>
        /// Returns the list behind Users, not a copy, so users added here appear through Users at
        /// once.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetUsers() => _users;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetConfigurations() => _configurations;
    }
}
