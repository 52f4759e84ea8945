/*
 * Counter element of a code. Its text is the next counter value, read and written back under a
 * process-wide lock and padded to PositionCount digits. A selection rule macro turns the values of
 * earlier elements into a counter key, and that key picks one of the codifier's linked registry
 * records, or a new one when none matches. Test values only format StartWith, and the regex
 * template accepts any run of digits.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using SelroLia.DOCs.Model.References.Codifier.Interfaces;
using SelroLia.DOCs.Model.References.Codifier.Macros;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    public class CounterElementReferenceObject : NumberElementsReferenceObject
    {
        /// <summary>
        /// The format is "D" plus PositionCount's string form, so StartWith 7 with a count of 3
        /// gives "D3" and "007". A null PositionCount gives "D", and the result is "7".
        /// </summary>
        public override string GetTestValue(string parameter)
        {
            int startwith = StartWith.GetInt32();
            var format = "D" + PositionCount?.ToString();
            return startwith.ToString(format);
        }

        /// <summary>
        /// Any number of digits matches, so padding width is not checked by the code template.
        /// </summary>
        public override string GetRegexTemplate(ReferenceObject referenceObject)
        {
            return "\\d+";
        }

        /// <summary>
        /// Keeps the caller's dictionary itself; it stays null unless GetNextNumber has set it
        /// before the value is computed.
        /// </summary>
        internal void SetComputatedElements(IDictionary<string, string> calculatedObjects)
        {
            _calculatedObjects = calculatedObjects;
        }

        protected override string GetTextValueInternal(ReferenceObject referenceObject)
        {
            // The static lock serializes the read, increment and write of counter records across
            // all counter element instances in this process.
            lock (_lockObject)
            {
                ReferenceInfo counterRegistryReferenceInfo = GetCounterRegistryReferenceInfo();

                using (var сounterSelectionRule = new CounterSelectionRuleMacros(new MacroContext(referenceObject), _parametersValuesProvider.SelectionRuleSourceCode))
                {
                    // The selection rule receives the dictionary set through
                    // SetComputatedElements.
                    ICounter counter = FindRegisteredCounter(сounterSelectionRule);

                    CounterInfo nextCounterInfo = counter.GetNextCounterValue(_parametersValuesProvider);
                    counter.UpdateCounterRegistryReferenceObject(nextCounterInfo, counterRegistryReferenceInfo);

                    var format = "D" + PositionCount?.ToString();
                    return nextCounterInfo.CurrentCounterValue.ToString(format);
                }
            }
        }

        private ReferenceInfo GetCounterRegistryReferenceInfo()
        {
            return Reference.Connection.ReferenceCatalog.Find(Counter.CounterRegistryCatalogGuid);
        }

        /// <summary>
        /// With no rule, the key is empty and no linked record is searched. Otherwise the key
        /// returned by the rule is compared with each linked record's key parameter, and the first
        /// equal one backs the counter. No match gives an unregistered counter, so a new record is
        /// created on update.
        /// </summary>
        private ICounter FindRegisteredCounter(ICounterSelectionRule selectionRule)
        {
            string counterKey = string.Empty;
            if (selectionRule == null)
            {
                return new Counter(counterKey, (CodifierReferenceObject)Master);
            }
            
            counterKey = selectionRule.Run(_calculatedObjects);
            // The rule is disposed here once its key is obtained.
            if (selectionRule is IDisposable disposableSelectionRule)
            {
                disposableSelectionRule.Dispose();
            }
            
            if (MasterObject is CodifierReferenceObject master)
            {
                foreach (ReferenceObject counterRegistryReferenceObject in master.CounterReferenceObjects)
                {
                    if (counterRegistryReferenceObject[Counter.KeyParameterGuid].GetString() == counterKey)
                    {
                        return new Counter(counterRegistryReferenceObject, (CodifierReferenceObject)Master);
                    }
                }
            }
            
            return new Counter(counterKey, (CodifierReferenceObject)Master);
        }
        internal CounterElementReferenceObject(NumberElementsReference reference) : base(reference)
        {
            // The provider is built from this element and supplies the selection rule source and
            // the counter settings.
            _parametersValuesProvider = new ParametersValuesProvider(this);
        }

        public BooleanParameter IsNullable
        {
            get { return (BooleanParameter)this[FieldKeys.IsNullable]; }
        }

        public Int32Parameter NullableConditions
        {
            get { return (Int32Parameter)this[FieldKeys.NullableConditions]; }
        }

        public Int32Parameter MaxCounterValue
        {
            get { return (Int32Parameter)this[FieldKeys.MaxCounterValue]; }
        }

        public Int32Parameter StartWith
        {
            get { return (Int32Parameter)this[FieldKeys.StartWith]; }
        }

        public Int32Parameter Step
        {
            get { return (Int32Parameter)this[FieldKeys.Step]; }
        }

        public Int32Parameter PositionCount
        {
            get { return (Int32Parameter)this[FieldKeys.PositionCount]; }
        }

        public Int32Parameter RestartDay
        {
            get { return (Int32Parameter)this[FieldKeys.RestartDay]; }
        }

        public Int32Parameter RestartMonth
        {
            get { return (Int32Parameter)this[FieldKeys.RestartMonth]; }
        }

        public StringParameter CounterSelectionRule
        {
            get { return (StringParameter)this[FieldKeys.CounterSelectionRule]; }
        }

        private IDictionary<string, string> _calculatedObjects;
        private ICounterTokenParametersValuesProvider _parametersValuesProvider;

        /// <summary>
        /// Static, so one lock covers every counter element, not each instance.
        /// </summary>
        private static readonly object _lockObject = new object();
    }
}
