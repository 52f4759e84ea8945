namespace SelroLia.DOCs.References.ParameterSyncRules
{
	/// <summary>
	/// Правило синхронизации связи: пути связей источника и приемника.
	/// </summary>
	public class RelationSyncRuleReferenceObject : ParameterSyncRuleReferenceObject
	{
		internal RelationSyncRuleReferenceObject(ParameterSyncRulesReference reference)
			: base(reference)
		{
		}
	}
}
