/*
 * Lists the diagnostic procedures as bit flags. Each member carries a resource key for its display
 * text and, through the Diagnostics attribute, the procedure class it stands for. DataContract and
 * EnumMember let the values take part in data contract serialization. The shown factories work
 * with single members: the settings template takes each value the enum helper yields except None,
 * and the procedure factory accepts one member at a time.
 */
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using System;
using SelroLia.DOCs.ServerResources.Attributes;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	/// <summary>
	/// Each member has its own power of two, so sets combine by OR; for example,
	/// SystemTablesDiagnostics | TableNamesDiagnostics = 1 | 32 = 33.
	/// </summary>
	[DataContract, Flags]
	public enum DatabaseDiagnosticsTypes
	{
		/// <summary>
		/// Zero means no procedure; it is skipped when the template is built and rejected by the
		/// procedure factory.
		/// </summary>
		[EnumMember]
		None = 0,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsSystemTables")]
		[Diagnostics(typeof(SystemTablesDiagnostics))]
		SystemTablesDiagnostics = 1,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsSystemColumns")]
		[Diagnostics(typeof(SystemColumnsDiagnostics))]
		SystemColumnsDiagnostics = 2,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsInitialParameterGroups")]
		[Diagnostics(typeof(InitialParameterGroupsDiagnostics))]
		InitialParameterGroupsDiagnostics = 4,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsInitialParameters")]
		[Diagnostics(typeof(InitialParametersDiagnostics))]
		InitialParametersDiagnostics = 8,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsDatabaseObjects")]
		[Diagnostics(typeof(DatabaseObjectsDiagnostics))]
		DatabaseObjectsDiagnostics = 16,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsTableNames")]
		[Diagnostics(typeof(TableNamesDiagnostics))]
		TableNamesDiagnostics = 32,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsFieldNames")]
		[Diagnostics(typeof(FieldNamesDiagnostics))]
		FieldNamesDiagnostics = 64,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsSimpleHierarchy")]
		[Diagnostics(typeof(SimpleHierarchyDiagnostics))]
		SimpleHierarchyDiagnostics = 128,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsReferencesLinkedObjects")]
		[Diagnostics(typeof(ReferencesLinkedObjectsDiagnostics))]
		ReferencesLinkedObjectsDiagnostics = 256,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsReferenceFiles")]
		[Diagnostics(typeof(ReferenceFilesDiagnostics))]
		ReferenceFilesDiagnostics = 512,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsReferencesTypedObjects")]
		[Diagnostics(typeof(ReferencesTypedObjectsDiagnostics))]
		ReferencesTypedObjectsDiagnostics = 1024,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsComplexHierarchyCycles")]
		[Diagnostics(typeof(ComplexHierarchyCyclesDiagnostics))]
		ComplexHierarchyCyclesDiagnostics = 2048,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsLaggedSequences")]
		[Diagnostics(typeof(LaggedSequencesDiagnostics))]
		LaggedSequencesDiagnostics = 4096,
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsLinkTableRelations")]
		[Diagnostics(typeof(LinkTableRelationsDiagnostics))]
		LinkTableRelationsDiagnostics = 8192,
		/// <summary>
		/// This is bit 2^14, the highest one used; the fifteen procedure members together sum to
		/// 32767.
		/// </summary>
		[EnumMember]
		[LocalizedDescription("DatabaseDiagnosticsForeignKeysIndexing")]
		[Diagnostics(typeof(ForeignKeysIndexingDiagnostics))]
		ForeignKeysIndexingDiagnostics = 16384,
	}
}
