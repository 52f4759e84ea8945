/*
 * Request for a data export. It carries mode values, object id groups, per-link settings trees and
 * output format choices. Eleven bool properties map onto bits of one Options flags value, so all
 * of those switches travel as a single serialized member. Each property reads and writes through
 * the private GetOptionValue and SetOptionValue helpers. A new message starts with only the
 * ExportStructure bit set.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Common;
	using Common.Converters;
	using Common.TextSerializers;

	/// <summary>
	/// Lets a SyncDataExportMessage be serialized and deserialized where an ExportMessage is
	/// declared.
	/// </summary>
	[DataContract]
	[KnownType(typeof(SyncDataExportMessage))]
	public class ExportMessage
	{
		/// <summary>
		/// Options starts as 1 (ExportStructure) rather than None, so structure export is on unless
		/// a caller clears it.
		/// </summary>
		public ExportMessage()
		{
			ExportStructure = true;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)] public virtual IntPtr ObjectHandle { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)] public virtual ExportEncryptionMode EncryptionMode { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)] public virtual ExportObjectsMode ObjectsMode { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)] public virtual ExportDialogsMode DialogsMode { get; set; }
		[DataMember(Order = 5, EmitDefaultValue = false)] public virtual ExportLinkedObjectsMode LinkedObjectsMode { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)] public virtual List<GroupObjects<int>> ObjectIDs { get; set; }

		/// <summary>
		/// Each value is a separate bit, so any set of options can be combined into one Options
		/// value.
		/// </summary>
		[DataContract]
		[Flags]
		public enum ExportMessageOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			ExportStructure = 1,
			[EnumMember]
			ExportPrototypes = 2,
			[EnumMember]
			ExportViews = 4,
			[EnumMember]
			ExportMacros = 8,
			[EnumMember]
			ExportAccesses = 16,
			[EnumMember]
			IncludeRevisionNamingRules = 32,
			[EnumMember]
			IncludeProductsApplicability = 64,
			[EnumMember]
			IncludeObjectStages = 128,
			[EnumMember]
			IncludeConfigurators = 256,
			[EnumMember]
			IncludeSigningParameters = 512,
			[EnumMember]
			IncludeCoordinates = 1024
		}

		/// <summary>
		/// Stores the state of all the bool option properties below; setting Options directly
		/// changes all of them at once.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)] public virtual ExportMessageOptions Options { get; set; }
		[DataMember(Order = 8, EmitDefaultValue = false)] public virtual ExportDataSettings[] Settings { get; set; }
		[DataMember(Order = 9, EmitDefaultValue = false)] public virtual ExportDataReferenceSettings[] StructureSettings { get; set; }
		[DataMember(Order = 10, EmitDefaultValue = false)] public virtual TextFormats DataFormat { get; set; }
		[DataMember(Order = 11, EmitDefaultValue = false)] public virtual bool Indent { get; set; }
		[DataMember(Order = 12, EmitDefaultValue = false)] public virtual ExportDataSettings[] AdditionalSettings { get; set; }
		[DataMember(Order = 13, EmitDefaultValue = false)] public virtual IReadOnlyCollection<Guid> ApplicationIds { get; set; }
		[DataMember(Order = 14, EmitDefaultValue = false)] public virtual ExportMode ExportMode { get; set; }
		[DataMember(Order = 15, EmitDefaultValue = false)] public virtual string FileName { get; set; }

		/// <summary>
		/// Each property below reads or writes one bit of Options and leaves the other bits
		/// unchanged.
		/// </summary>
		public bool ExportStructure
		{
			get { return GetOptionValue(ExportMessageOptions.ExportStructure); }
			set { SetOptionValue(ExportMessageOptions.ExportStructure, value); }
		}

		public bool ExportPrototypes
		{
			get { return GetOptionValue(ExportMessageOptions.ExportPrototypes); }
			set { SetOptionValue(ExportMessageOptions.ExportPrototypes, value); }
		}

		public bool ExportViews
		{
			get { return GetOptionValue(ExportMessageOptions.ExportViews); }
			set { SetOptionValue(ExportMessageOptions.ExportViews, value); }
		}

		public bool ExportMacros
		{
			get { return GetOptionValue(ExportMessageOptions.ExportMacros); }
			set { SetOptionValue(ExportMessageOptions.ExportMacros, value); }
		}

		public bool ExportAccesses
		{
			get { return GetOptionValue(ExportMessageOptions.ExportAccesses); }
			set { SetOptionValue(ExportMessageOptions.ExportAccesses, value); }
		}

		public bool IncludeRevisionNamingRules
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeRevisionNamingRules); }
			set { SetOptionValue(ExportMessageOptions.IncludeRevisionNamingRules, value); }
		}

		public bool IncludeConfigurators
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeConfigurators); }
			set { SetOptionValue(ExportMessageOptions.IncludeConfigurators, value); }
		}

		public bool IncludeProductsApplicability
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeProductsApplicability); }
			set { SetOptionValue(ExportMessageOptions.IncludeProductsApplicability, value); }
		}

		public bool IncludeObjectStages
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeObjectStages); }
			set { SetOptionValue(ExportMessageOptions.IncludeObjectStages, value); }
		}

		public bool IncludeSigningParameters
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeSigningParameters); }
			set { SetOptionValue(ExportMessageOptions.IncludeSigningParameters, value); }
		}

		public bool IncludeCoordinates
		{
			get { return GetOptionValue(ExportMessageOptions.IncludeCoordinates); }
			set { SetOptionValue(ExportMessageOptions.IncludeCoordinates, value); }
		}

		/// <summary>
		/// A bit is on when masking Options with it gives back the bit. For example, with Options 5
		/// (ExportStructure and ExportViews), 5 &amp; 4 is 4, so ExportViews is true, and 5 &amp; 2
		/// is 0, so ExportPrototypes is false.
		/// </summary>
		private bool GetOptionValue(ExportMessageOptions option)
		{
			return (Options & option) == option;
		}

		/// <summary>
		/// Sets a bit with OR and clears it with AND of its complement. For example, clearing
		/// ExportStructure from 5 gives 5 &amp; ~1 = 4, which keeps ExportViews.
		/// </summary>
		private void SetOptionValue(ExportMessageOptions option, bool value)
		{
			if (value)
			{
				Options |= option;
			}
			else
			{
				Options &= ~option;
			}
		}

		/// <summary>
		/// Only the modes, the object id groups and Options are shown; the settings arrays, format
		/// and file name are left out of the text.
		/// </summary>
		public override string ToString()
		{
			return $"{nameof(ExportMessage)}{{EncryptionMode={EncryptionMode}; ObjectsMode={ObjectsMode}; " +
				$"DialogsMode={DialogsMode}; LinkedObjectsMode={LinkedObjectsMode};" +
				$"ObjectIDs={ObjectToStringConverter.Convert(ObjectIDs, null)}Options=[{Options}]}}";
		}
	}
}
