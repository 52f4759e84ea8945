using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Outcome of a group approval task; each outcome names the transition to follow through
	/// TransitionGuid and how the task result is decided through Condition.
	/// </summary>
	public class AgreementSolutionReferenceObject : SpecialReferenceObject<AgreementSolutionReference>
	{
		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);

			// Only copies carry a Prototype, so a newly created outcome skips all the copy
			// bookkeeping below.
			if (Prototype != null)
			{
				ProcedureReferenceObject procedure = ProcessNativeManager.GetProcedure(this);
				Guid prototypeGuid = ((DesktopObject)Prototype).Guid;

				// When the whole procedure is itself a copy, the old-to-new GUID pair goes into
				// the procedure map instead of the extended data being copied here.
				if (procedure.Prototype != null)
				{
					procedure.Map[prototypeGuid] = Guid;
				}
				else
				{
					// Extended data is copied directly only when the copy stays inside the
					// procedure that owns the prototype; a copy into another procedure gets
					// nothing at this point.
					if (procedure.Guid == ProcessNativeManager.GetProcedure(Prototype).Guid) // Копирую в тот же процесс
					{
						procedure.ExtendedDataAdapter.CopyData(new Dictionary<Guid, ReferenceObject> { { prototypeGuid, this } });
					}
				}
			}
		}
		
		/// <summary>
		/// Проверяет ссылку на задание параметров в решении агрегированного задания.
		/// Проверка на заполнение параметров решения в агрегированном задании и на наличие в ссылке полей расширения с реквизитами решения.
		/// </summary>
		/// <param name="checkedItems">Множество уже проверенных объектов.</param>
		/// <returns>Общий результат проверок, false если любая из проверок вернула false, true - если все проверки вернули true.</returns>
		public CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
		{
			// The set is shared across one validation pass, so an object reached again through
			// another path is reported once and is counted as a success.
			if (checkedItems.Contains(Guid))	//во избежание двойного прохождения правил проверок
			{
				return CheckRuleResult.Success;
			}

			checkedItems.Add(Guid);

			// The cast result is used below without a null check, so this object must belong to an
			// AgreementObject.
			AgreementObject agreement = MasterObject as AgreementObject;
			// An unset transition is reported as a parameter failure that points the user at the
			// field to fill in.
			if (TransitionGuid == Guid.Empty)
			{
				return CheckRuleResult.Get(
				   new FailureRuleResultDetail(string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.StateFailureRuleDetailNameFormat, agreement, agreement.OwnerProcedure),
					string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.InvalidListObjectNoParameterException, agreement.SolutionsLink.LinkGroup.Name, this, TransitionGuid.ParameterInfo.Name), DetailTypes.Parameter, false));
			}

			// A GUID that no longer matches any transition of the agreement, for example after
			// that transition was deleted, is reported as a system failure.
			if (agreement.BranchesReference.Find(TransitionGuid) == null)
			{
				return CheckRuleResult.Get(new SystemFailureRuleDetail(
					string.Format(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.InvalidListObjectParameterException, agreement.SolutionsLink.LinkGroup.Name, this, TransitionGuid.ParameterInfo.Name)));
			}

			return CheckRuleResult.Success;
		}

		internal AgreementSolutionReferenceObject(AgreementSolutionReference reference) :
			base(reference)
		{
		}

		/// <summary>
		/// Получает класс данной ссылки.
		/// </summary>
		public AgreementSolutionType Class
		{
			get
			{
				return (AgreementSolutionType)base.Class;
			}
		}

		/// <summary>
		/// Получает параметр "Наименование".
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		/// <summary>
		/// Возвращает GUID перехода, по которому будет осуществлен переход в случае положительного решения агрегированного задания.
		/// </summary>
		public GuidParameter TransitionGuid
		{
			get
			{
				return (GuidParameter)this[FieldKeys.TransitionGuid];
			}
		}

		/// <summary>
		/// Возвращает тип решения при определении результата выполнения агрегированного задания.
		/// </summary>
		public Int32Parameter Condition
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.Condition];
			}
		}

		/// <summary>
		/// Содержит GUID полей объекта "Решение агрегированного задания" справочника "Ссылки типового процесса".
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Получает GUID поля "Наименование".
			/// </summary>
			public static readonly Guid Name = new Guid("5e301da5-d040-451a-bb95-853db1950e87");

			/// <summary>
			/// Получает GUID поля "Переход, по которому будет выполнен переход агрегированного задания с положительным решением".
			/// </summary>
			public static readonly Guid TransitionGuid = new Guid("cae59471-a972-4539-8195-8dfae9910da3");

			/// <summary>
			/// Получает GUID поля "Тип решения".
			/// </summary>
			public static readonly Guid Condition = new Guid("583529f9-3c15-4590-99c5-aeedb59c4990");
		}

		/// <summary>
		/// Содержит константы, определяющие виды доступных решений для агрегированного действия.
		/// </summary>
		public enum ConditionTypes
		{
			/// <summary>
			/// Любое одно из действий.
			/// </summary>
			Any = 0,

			/// <summary>
			/// Все действия.
			/// </summary>
			All = 1,

			/// <summary>
			/// Простое большинство от всех действий.
			/// </summary>
			SimpleMajority = 2
		}
	}
}
