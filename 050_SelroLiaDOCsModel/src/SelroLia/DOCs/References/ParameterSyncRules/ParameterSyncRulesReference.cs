/*
 * Holds the parameter and relation sync rules of a dataset sync rule and picks each record's type
 * from its class guid. The nested Factory builds it from a master parameter group and returns no
 * class tree.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ParameterSyncRules
{
	/// <summary>
	/// Список правил синхронизации параметров и связей правила синхронизации справочника.
	/// </summary>
	public class ParameterSyncRulesReference : SpecialReference<ParameterSyncRuleReferenceObject>
	{
		private ParameterSyncRulesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override ParameterSyncRuleReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Only the RelationSyncRule guid gives the relation subclass; a null class or any
			// other guid gives the plain rule. ParameterElementsSyncRules uses that type to leave
			// relation rules out.
			if (classObject?.Guid == ParameterSyncRuleReferenceObject.ClassKeys.RelationSyncRule)
				return new RelationSyncRuleReferenceObject(this);

			return new ParameterSyncRuleReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ParameterSyncRulesReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override ParameterSyncRulesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ParameterSyncRulesReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				return null;
			}
		}
	}
}
