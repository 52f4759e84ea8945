using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ReferenceSyncRules;

namespace SelroLia.DOCs.References.MasterDataBindings
{
	/// <summary>
	/// An object of the data-exchange rules reference (master data bindings,
	/// SystemParameterGroups.MasterDataBindings); the libraries' usage rules link to one as their rule.
	/// Its list of reference rules says which reference's objects become objects of which reference.
	/// </summary>
	public class MasterDataBindingReferenceObject : SpecialReferenceObject<MasterDataBindingReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Сдавать в архив созданные объекты.
			/// </summary>
			public static readonly Guid AutoCheckIn = new Guid("2ab685b9-f56f-4cc0-9ad3-3cc675d9c3d0");
		}

		public static class RelationKeys
		{
			/// <summary>
			/// Правила синхронизации справочников.
			/// </summary>
			public static readonly Guid ReferenceSyncRules = new Guid("2b84eac6-dff6-4380-8dc8-e63d39b31eb6");
		}

		internal MasterDataBindingReferenceObject(MasterDataBindingReference reference)
			: base(reference)
		{
		}

		public BooleanParameter AutoCheckIn => (BooleanParameter)this[FieldKeys.AutoCheckIn];

		public ReferenceObjectCollection<DatasetSyncRuleReferenceObject> ReferenceSyncRules
			=> Links.ToMany[RelationKeys.ReferenceSyncRules].Objects as ReferenceObjectCollection<DatasetSyncRuleReferenceObject>;
	}
}
