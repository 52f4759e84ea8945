/*
 * Holds the class sync rules of a dataset sync rule and creates every record as a
 * ClassSyncRuleReferenceObject. Its only constructor is private, so the nested Factory builds it
 * from a master parameter group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ClassSyncRules
{
	/// <summary>
	/// Список правил синхронизации классов правила синхронизации справочника.
	/// </summary>
	public class ClassSyncRulesReference : SpecialReference<ClassSyncRuleReferenceObject>
	{
		private ClassSyncRulesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// The class is not read, so every record gets one type.
		/// </summary>
		protected override ClassSyncRuleReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new ClassSyncRuleReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ClassSyncRulesReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override ClassSyncRulesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ClassSyncRulesReference(masterGroup);
			}

			/// <summary>
			/// No class tree is made for this reference.
			/// </summary>
			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				return null;
			}
		}
	}
}
