/*
 * Holds the dataset sync rules of a data-exchange rule, each created as a
 * DatasetSyncRuleReferenceObject. Its only constructor is private, so the nested Factory builds it
 * from a master parameter group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ReferenceSyncRules
{
	/// <summary>
	/// Список правил синхронизации справочников правила обмена данными.
	/// </summary>
	public class DatasetSyncRulesReference : SpecialReference<DatasetSyncRuleReferenceObject>
	{
		private DatasetSyncRulesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// The class is not read, so every record gets the same type.
		/// </summary>
		protected override DatasetSyncRuleReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new DatasetSyncRuleReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<DatasetSyncRulesReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override DatasetSyncRulesReference CreateReference(ParameterGroup masterGroup)
			{
				return new DatasetSyncRulesReference(masterGroup);
			}

			/// <summary>
			/// Returns null: no class tree of its own is made.
			/// </summary>
			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				return null;
			}
		}
	}
}
