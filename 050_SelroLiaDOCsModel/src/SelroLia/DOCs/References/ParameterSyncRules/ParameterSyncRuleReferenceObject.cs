/*
 * Gives typed access to one parameter sync rule: its source Path and target ExternalPath as string
 * parameters, read through the guids in FieldKeys.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.ParameterSyncRules
{
	/// <summary>
	/// Правило синхронизации параметра: путь в источнике (Path) и путь в приемнике (ExternalPath).
	/// </summary>
	public class ParameterSyncRuleReferenceObject : SpecialReferenceObject<ParameterSyncRulesReference>
	{
		public static class FieldKeys
		{
			public static readonly Guid Path = new Guid("ea1b575a-33d3-40b7-ba13-f5c976a70c32");

			public static readonly Guid ExternalPath = new Guid("ca96e546-3e15-4730-9a68-25f03019c3be");
		}

		/// <summary>
		/// ParameterSyncRulesReference compares a record's class guid with RelationSyncRule to
		/// choose RelationSyncRuleReferenceObject; ParameterSyncRule is not checked there.
		/// </summary>
		public static class ClassKeys
		{
			/// <summary>
			/// Правило параметра.
			/// </summary>
			public static readonly Guid ParameterSyncRule = new Guid("ad484ca5-b5ff-4771-a7d6-ae313374897c");

			/// <summary>
			/// Правило связи.
			/// </summary>
			public static readonly Guid RelationSyncRule = new Guid("e4cf51ca-a411-4011-a37c-fb08d98b96bf");
		}

		internal ParameterSyncRuleReferenceObject(ParameterSyncRulesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// An explicit cast: a field of another parameter type throws InvalidCastException.
		/// </summary>
		public StringParameter Path => (StringParameter)this[FieldKeys.Path];

		public StringParameter ExternalPath => (StringParameter)this[FieldKeys.ExternalPath];
	}
}
