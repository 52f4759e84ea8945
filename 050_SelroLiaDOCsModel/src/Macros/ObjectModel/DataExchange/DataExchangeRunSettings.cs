/*
 * Holds the parameters of one data exchange run as read-only properties, set once by an internal
 * constructor. Only the context is required. The settings-dialog and reference-lookup functions
 * are taken from the context, and every other argument is stored exactly as passed, null included.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange
{
	public sealed class DataExchangeRunSettings
	{
		internal DataExchangeRunSettings(
			MacroContext context,
			Type macroProviderType,
			string name,
			string referenceRuleName,
			bool isImport,
			bool showDialog,
			bool advancedLogging,
			string filePath,
			bool usePackage,
			string referenceName,
			string filterString,
			ReferenceObject rootObject,
			bool onlyChildrenObjects,
			IReadOnlyCollection<object> objects,
			string catalogFolder,
			Dictionary<string, object> extendedProperties,
			IReadOnlyCollection<ReferenceObject> attachToObjects,
			int? readPacketSize,
			int? writePacketSize,
			int count,
			int offset,
			IReadOnlyCollection<string> sortFields,
			bool deleting,
			string server,
			bool allowProcessingList,
			bool reloadObjects,
			bool showWaitingDialog,
			Dictionary<string, object> transferData,
			string connectionString,
			bool onlyStructure)
		{
			// A null context throws ArgumentNullException before any property is set, so no
			// instance can exist without one.
			Context = context ?? throw new ArgumentNullException(nameof(context));
			// ShowSettingsDialog and GetReference have no constructor parameters of their own;
			// both are obtained from the context here.
			ShowSettingsDialog = context.ShowDataExchangeDialog;
			GetReference = context.GetReference;
			MacroProviderType = macroProviderType;
			Name = name;
			ReferenceRuleName = referenceRuleName;
			IsImport = isImport;
			ShowDialog = showDialog;
			AdvancedLogging = advancedLogging;
			FilePath = filePath;
			UsePackage = usePackage;
			ReferenceName = referenceName;
			FilterString = filterString;
			RootObject = rootObject;
			OnlyChildrenObjects = onlyChildrenObjects;
			Objects = objects;
			CatalogFolder = catalogFolder;
			// Dictionaries and collections are kept by reference, so the caller and this object
			// share the same instances, and entries added later are visible here.
			ExtendedProperties = extendedProperties;
			AttachToObjects = attachToObjects;
			ReadPacketSize = readPacketSize;
			WritePacketSize = writePacketSize;
			Count = count;
			Offset = offset;
			SortFields = sortFields;
			Deleting = deleting;
			Server = server;
			AllowProcessingList = allowProcessingList;
			ReloadObjects = reloadObjects;
			ShowWaitingDialog = showWaitingDialog;
			TransferData = transferData;
			ConnectionString = connectionString;
			OnlyStructure = onlyStructure;
		}

		public MacroContext Context { get; }

		public Type MacroProviderType { get; }

		public string Name { get; }

		public string ReferenceRuleName { get; }

		public bool IsImport { get; }

		/// <summary>
		/// A null packet size means no size was given; the value is neither checked nor defaulted
		/// here.
		/// </summary>
		public int? ReadPacketSize { get; }

		public int? WritePacketSize { get; }

		public bool ShowDialog { get; }

		public bool AdvancedLogging { get; }

		public string FilePath { get; }

		public bool UsePackage { get; }

		public string ReferenceName { get; }

		public string FilterString { get; }

		public ReferenceObject RootObject { get; }

		public bool OnlyChildrenObjects { get; }

		/// <summary>
		/// Count and Offset are plain ints with no range check, so zero or negative values pass
		/// through unchanged.
		/// </summary>
		public int Count { get; }

		public int Offset { get; }

		public IReadOnlyCollection<string> SortFields { get; }

		public IReadOnlyCollection<object> Objects { get; }

		public string CatalogFolder { get; }

		public Dictionary<string, object> ExtendedProperties { get; }

		public IReadOnlyCollection<ReferenceObject> AttachToObjects { get; }

		public Func<ReferenceObject, object, Boolean> ShowSettingsDialog { get; }

		public Func<String, Reference> GetReference { get; }

		public bool Deleting { get; }

		public string Server { get; }

		public bool AllowProcessingList { get; }

		public bool ReloadObjects { get; }

		public bool ShowWaitingDialog { get; }

		/// <summary>
		/// Like ExtendedProperties, this is a mutable dictionary exposed directly, so readers can
		/// change its entries.
		/// </summary>
		public Dictionary<string, object> TransferData { get; }

		public string ConnectionString { get; }

		public bool OnlyStructure { get; }

		/// <summary>
		/// Returns Name, which may be null because the constructor does not check it.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
