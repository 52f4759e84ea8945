/*
 * Wraps one counter, either backed by an existing counter registry record or known only by its key
 * when no record exists yet. The next value comes from NextCounterValueGetterService.
 * UpdateCounterRegistryReferenceObject writes it back, editing the existing record or creating a
 * new one and linking it to the codifier. Value, IsCheckedOut, the date properties and the
 * check-out flags read the record directly, so they throw NullReferenceException on a counter
 * built from a key; HasRegistered tells the two cases apart.
 */
using System;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using SelroLia.DOCs.Model.References.Codifier.Interfaces;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	using Resources = SelroLia.DOCs.Resources;
    internal class Counter: ICounter
    {
        /// <summary>
        /// Guids of the counter registry reference and its parameters, shared with ResetCounter and
        /// CounterElementReferenceObject.
        /// </summary>
        internal static readonly Guid CounterRegistryCatalogGuid = new Guid("d7d0c60d-f0d4-4c94-9501-33a917086805");
        internal static readonly Guid CounterValueParameterGuid = new Guid("8a2a78d2-5661-482d-a661-6343c5a92779");
        internal static readonly Guid DateOfLastRecordParameterGuid = new Guid("0a669fa3-d502-4189-82d2-400b4f3ffc4b");
        internal static readonly Guid RestartDateParameterGuid = new Guid("87877450-c793-442d-8c15-3def467d453e");
        internal static readonly Guid KeyParameterGuid = new Guid("3aba07be-4b38-4888-9236-319c6fe88113");

        private readonly CodifierReferenceObject _codifierReferenceObject;
        private readonly string _key;
        private readonly ReferenceObject _registryCounterReferenceObject;

        /// <summary>
        /// Each counter gets its own service instance.
        /// </summary>
        private INextCounterValueGetterService _nextCounterValueGetterService;

        /// <summary>
        /// Base constructor; the two constructors below chain to it and add either the record or
        /// the key.
        /// </summary>
        public Counter(CodifierReferenceObject codifierReferenceObject)
        {
            _codifierReferenceObject = codifierReferenceObject;
            _nextCounterValueGetterService = new NextCounterValueGetterService();

        }

        public Counter(ReferenceObject referenceObject, CodifierReferenceObject codifierReferenceObject) : this(codifierReferenceObject)
        {
            _registryCounterReferenceObject = referenceObject;
        }

        public Counter(string key, CodifierReferenceObject codifierReferenceObject) : this(codifierReferenceObject)
        {
            _key = key;
        }

        /// <summary>
        /// The key comes from the registry record when there is one, otherwise from the key given
        /// to the constructor.
        /// </summary>
        public string Key => _registryCounterReferenceObject == null ? _key : _registryCounterReferenceObject[KeyParameterGuid].GetString();

        public int Value => _registryCounterReferenceObject[CounterValueParameterGuid].GetInt32();

        public bool IsCheckedOut => _registryCounterReferenceObject.IsCheckedOut;

        public bool IsCheckedOutByCurrentUser => _registryCounterReferenceObject.IsCheckedOutByCurrentUser;

        public DateTime LastRecordDate => _registryCounterReferenceObject[DateOfLastRecordParameterGuid].GetDateTime();

        public DateTime RestartDate => _registryCounterReferenceObject[RestartDateParameterGuid].GetDateTime();

        public bool HasRegistered => _registryCounterReferenceObject != null;

        public CounterInfo GetNextCounterValue(ICounterTokenParametersValuesProvider сounterTokenParametersValuesProvider)
        {
            return _nextCounterValueGetterService.GetNextCounterValue(this, сounterTokenParametersValuesProvider);
        }

        /// <summary>
        /// Values of zero or less are rejected before anything is written, so the -1 set by
        /// ResetCounter can never be stored through this path. With no backing record a new record
        /// is created; otherwise the existing one is edited.
        /// </summary>
        public void UpdateCounterRegistryReferenceObject(CounterInfo counterInfo, ReferenceInfo counterRegistryReferenceInfo)
        {
            if (counterInfo.CurrentCounterValue <= 0)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.WrongCounterValue);
            }

            if (_registryCounterReferenceObject == null)
            {
                CreateNewCounterRegistryReferenceObject(counterInfo, counterRegistryReferenceInfo);
                return;
            }

            ModifyCounterRegistryReferenceObject(counterInfo, _registryCounterReferenceObject);
        }

        /// <summary>
        /// Value and last-record date are always written, while the restart date changes only when
        /// NeedRestart is set. On failure, edit mode is cancelled if still active and the exception
        /// is rethrown.
        /// </summary>
        private void ModifyCounterRegistryReferenceObject(CounterInfo counterInfo, ReferenceObject counterRegistryReferenceObject)
        {
            counterRegistryReferenceObject.BeginChanges(true);
            try
            {
                counterRegistryReferenceObject[CounterValueParameterGuid].Value = counterInfo.CurrentCounterValue;
                counterRegistryReferenceObject[DateOfLastRecordParameterGuid].Value = counterInfo.CurrentDate;
                if (counterInfo.NeedRestart)
                {
                    counterRegistryReferenceObject[RestartDateParameterGuid].Value = counterInfo.CurrentDate;
                }

                counterRegistryReferenceObject.EndChanges();
            }
            catch
            {
                if (counterRegistryReferenceObject.Changing)
                {
                    counterRegistryReferenceObject.CancelChanges();
                }
                throw;
            }
        }

        /// <summary>
        /// The new record gets the key, the value and the same current date for both dates, and is
        /// committed before the codifier is opened to add the link. The catch cancels only
        /// whichever of the two objects is still in edit mode.
        /// </summary>
        private void CreateNewCounterRegistryReferenceObject(CounterInfo counterInfo, ReferenceInfo counterRegistryReferenceInfo)
        {
            ReferenceObject counterRegistryReferenceObject = counterRegistryReferenceInfo.CreateReference().CreateReferenceObject();
            try
            {
                counterRegistryReferenceObject[KeyParameterGuid].Value = counterInfo.Key;
                counterRegistryReferenceObject[CounterValueParameterGuid].Value = counterInfo.CurrentCounterValue;
                counterRegistryReferenceObject[DateOfLastRecordParameterGuid].Value = counterInfo.CurrentDate;
                counterRegistryReferenceObject[RestartDateParameterGuid].Value = counterInfo.CurrentDate;
                counterRegistryReferenceObject.EndChanges();

                _codifierReferenceObject.BeginChanges(true);
                _codifierReferenceObject.AddLinkedCounter(counterRegistryReferenceObject);
                _codifierReferenceObject.EndChanges();
            }
            catch
            {
                if (counterRegistryReferenceObject.Changing)
                {
                    counterRegistryReferenceObject.CancelChanges();
                }

                if(_codifierReferenceObject.Changing)
                {
                    _codifierReferenceObject.CancelChanges();
                }
                
                throw;
            }
        }
    }
}
