/*
 * Adapts a CounterElementReferenceObject to the counter settings interface. Each property reads
 * the object's parameter on every access, so the values reflect its current state rather than a
 * snapshot. A null object is rejected in the constructor.
 */
using System;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	class ParametersValuesProvider : ICounterTokenParametersValuesProvider
	{
		private readonly CounterElementReferenceObject _counterElementReferenceObject;

		public ParametersValuesProvider(CounterElementReferenceObject counterElementReferenceObject)
		{
			_counterElementReferenceObject = counterElementReferenceObject ?? throw new ArgumentNullException(nameof(counterElementReferenceObject));
		}

		public bool IsNullable => _counterElementReferenceObject.IsNullable.GetBoolean();

		public int StartValue => _counterElementReferenceObject.StartWith.GetInt32();

		public int Step => _counterElementReferenceObject.Step.GetInt32();

		public int MaxCounterValue => _counterElementReferenceObject.MaxCounterValue.GetInt32();

		public int RestartDay => _counterElementReferenceObject.RestartDay.GetInt32();

		public int RestartMonth => _counterElementReferenceObject.RestartMonth.GetInt32();

		/// <summary>
		/// Raw integer that NextCounterValueGetterService casts to CounterRestartConditions.
		/// </summary>
		public int NullableConditions => _counterElementReferenceObject.NullableConditions.GetInt32();

		public string SelectionRuleSourceCode => _counterElementReferenceObject.CounterSelectionRule.GetString();
	}
}
