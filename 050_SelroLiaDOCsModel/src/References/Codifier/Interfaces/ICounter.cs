using System;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using SelroLia.DOCs.Model.References.Codifier.NumberElements;

namespace SelroLia.DOCs.Model.References.Codifier.Interfaces
{
    /// <summary>
    /// интерфейс поведения зарегистрированного счетчика
    /// </summary>
    internal interface ICounter
    {
        /// <summary>
        /// уникальный ключ
        /// </summary>
        public string Key{get;}

        /// <summary>
        /// текущее значение счетчика
        /// </summary>
        public int Value {get;}
        /// <summary>
        /// заблокирован ли справочник для записи
        /// </summary>
        public bool IsCheckedOut {get;}
        /// <summary>
        /// заблокирован ли справочник для записи текущим пользователем
        /// </summary>
        public bool IsCheckedOutByCurrentUser{get;}
        /// <summary>
        /// дата последней записи нового значения счетчика
        /// </summary>
        public DateTime LastRecordDate {get; }
        /// <summary>
        /// дата в которую происходит перезапуск
        /// </summary>
        public DateTime RestartDate { get; }
        /// <summary>
        /// зарегистрирован ли счетчик
        /// </summary>
        public bool HasRegistered { get; }


        /// <summary>
        /// логика получения нового значения счетчика
        /// </summary>
        /// <param name="сounterTokenParametersValuesProvider">вспомогательный элемент содержащий данные о счетчике перед инкрементом и хелпер для макросов пользовательской логики инкремента</param>
        /// <returns>информация о новом значении счетчика</returns>
        public CounterInfo GetNextCounterValue(ICounterTokenParametersValuesProvider сounterTokenParametersValuesProvider);

        /// <summary>
        /// обновляет значение счетчика в хранилище
        /// </summary>
        /// <param name="counterInfo">информация о новом значении счетчика</param>
        /// <param name="counterRegistryReferenceInfo">данные справочника реестра счетчиков</param>
        public void UpdateCounterRegistryReferenceObject(CounterInfo counterInfo, ReferenceInfo counterRegistryReferenceInfo);
    }
}
