using SelroLia.DOCs.Model.Processes.Resources;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules.RuleResults.Details.Internal
{
	/// <summary>
	/// Внутренний класс результата правила <see cref="SetNecessityRule"/>
	/// </summary>
	public sealed class NoSetFailureRuleResultDetail : FailureRuleResultDetail
	{
		/// <summary>
		/// Конструктор класса
		/// </summary>
		public NoSetFailureRuleResultDetail()
			: base(Resources.Strings.Texts.DoNotSpecifySetOfRolesText,
				  Resources.Strings.Texts.SomeParametersOfInterestProceduresReferToMissingSetOfRolesText)
		{
		}
	}
}
