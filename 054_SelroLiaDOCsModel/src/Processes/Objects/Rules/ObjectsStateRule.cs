using System;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Стандартное правило проверки возможности регистрации процедуры на объекте. Проверяет состояние каждого объекта
	/// </summary>
	public sealed class ObjectsStateRule : Rule<CreateProcessContext>
	{
		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public static readonly Guid RuleGuid = new Guid("32A5AE34-FDA4-494F-B680-0254FCB49F67");

		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public override Guid Guid
		{
			get
			{
				return ObjectsStateRule.RuleGuid;
			}
		}

		/// <summary>
		/// Имя правила
		/// </summary>
		public override string Name
		{
			get
			{
				return Texts.Rules_ObjectsStateRule_Name;
			}
		}

		/// <summary>
		/// Комментарий
		/// </summary>
		public override string Comment
		{
			get
			{
				return Texts.Rules_ObjectsStateRule_Comment;
			}
		}

		/// <summary>
		/// Проверяет правило
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <returns>Результат проверки правила</returns>
		public override CheckRuleResult CheckRule(CreateProcessContext context)
		{
			// Starting an existing workflow skips this check; it applies only to creating a
			// process.
			if (context is InitiateWorkflowContext)
			{
				return CheckRuleResult.Success;
			}

			// One detail per object that is newly added, or stored but locked on storage or in
			// exchange to storage; no matching object means success.
			var resultDetails =
				from referenceObject in context.GetObjects()
				let storedAndNotAdded = !referenceObject.IsAdded && referenceObject.Reference.ParameterGroup.SupportsDesktop && (referenceObject.LockState == ReferenceObjectLockState.CheckedOutForAdd || referenceObject.LockState == ReferenceObjectLockState.CheckedOutForEdit)
				where referenceObject.IsAdded || storedAndNotAdded
				select new ReferenceObjectStateResultDetail(referenceObject);

			return CheckRuleResult.Get(resultDetails);
		}

	}
}
