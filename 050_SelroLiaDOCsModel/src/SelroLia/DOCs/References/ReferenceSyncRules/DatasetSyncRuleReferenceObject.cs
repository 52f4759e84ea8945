using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ClassSyncRules;
using SelroLia.DOCs.References.MasterDataBindings;
using SelroLia.DOCs.References.ParameterSyncRules;

namespace SelroLia.DOCs.References.ReferenceSyncRules
{
	/// <summary>
	/// Правило синхронизации справочника (список правила обмена данными): справочник-источник (Path)
	/// и справочник-приемник (ExternalPath) в виде "[guid]", с правилами классов и параметров.
	/// </summary>
	public class DatasetSyncRuleReferenceObject : SpecialReferenceObject<DatasetSyncRulesReference>
	{
		public static class FieldKeys
		{
			public static readonly Guid Path = new Guid("351e8ed0-9408-4836-b8ff-8b386be5b9db");

			public static readonly Guid ExternalPath = new Guid("1456c863-d9f8-40ea-ae03-d286d211d7ed");
		}

		public static class RelationKeys
		{
			/// <summary>
			/// Правила синхронизации классов.
			/// </summary>
			public static readonly Guid ClassSyncRules = new Guid("9bd697f6-ecd6-42f4-bbf1-dbef24c178ca");

			/// <summary>
			/// Правила синхронизации параметров и связей.
			/// </summary>
			public static readonly Guid ParameterSyncRules = new Guid("7d396a55-6271-4a0a-b357-d5f6d1f4a94c");
		}

		internal DatasetSyncRuleReferenceObject(DatasetSyncRulesReference reference)
			: base(reference)
		{
		}

		public StringParameter Path => (StringParameter)this[FieldKeys.Path];

		public StringParameter ExternalPath => (StringParameter)this[FieldKeys.ExternalPath];

		/// <summary>
		/// Правило обмена данными, которому принадлежит правило.
		/// </summary>
		public new MasterDataBindingReferenceObject MasterObject => base.MasterObject as MasterDataBindingReferenceObject;

		public ReferenceObjectCollection<ClassSyncRuleReferenceObject> ClassSyncRules
			=> Links.ToMany[RelationKeys.ClassSyncRules].Objects as ReferenceObjectCollection<ClassSyncRuleReferenceObject>;

		public ReferenceObjectCollection<ParameterSyncRuleReferenceObject> ParameterSyncRules
			=> Links.ToMany[RelationKeys.ParameterSyncRules].Objects as ReferenceObjectCollection<ParameterSyncRuleReferenceObject>;

		/// <summary>
		/// Правила параметров (без правил связей).
		/// </summary>
		public IEnumerable<ParameterSyncRuleReferenceObject> ParameterElementsSyncRules
			=> ParameterSyncRules.AsList.Where(rule => rule is not RelationSyncRuleReferenceObject);
	}
}
