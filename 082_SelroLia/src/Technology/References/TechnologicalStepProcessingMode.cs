using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.TechDocs;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Представляет технологический переход "Режим обработки технологического перехода"
    /// </summary>
    public class TechnologicalStepProcessingMode : SpecialReferenceObject<TechnologicalStepProcessingModeReference>,
        IProcessingModeParametersProvider, ITechnologicalObjectParametersProvider
    {
        #region Константы
        /// <summary>
        /// Parameter and link group keys of this catalog; they must match the identifiers stored in
        /// the database.
        /// </summary>
        private static class ProcessingModeParameters
        {
            public static readonly Guid ParValueText = new Guid("095693C6-E8DF-4E4C-81C5-7C3696B5F96E"); // Текст
            public static readonly Guid ParValueNumber = new Guid("F8068909-327E-4776-BB60-7C7EFCC33601"); // Число
            public static readonly Guid TPStepProcLinksMode = new Guid("0D1C7D48-89CC-409D-81C3-B34292B95F85"); // Параметры режимов обработки (One-to-One)
            public static readonly Guid TPStepProcessingModeLinksUnit = new Guid("6E96AE3F-C1B9-4810-9F7B-2668E387B5A4"); // Единицы измерения (One-to-One)
        }
        #endregion
        internal TechnologicalStepProcessingMode(TechnologicalStepProcessingModeReference reference) : base(reference)
        {

        }
        #region Свойства
        /// <summary>
        /// Входящая связь One-To-One к Параметрам режимов обработки
        /// </summary>
        public OneToOneLink TPStepProcLinksMode
        {
            // Checks the link group first so an item without this link returns null instead of
            // failing on the indexer.
            get { return Links.ToOne.LinkGroups.Find(ProcessingModeParameters.TPStepProcLinksMode) == null ? null : Links.ToOne[ProcessingModeParameters.TPStepProcLinksMode]; }
        }

        /// <summary>
        /// Ссылка на параметры из Состояния Параметров обрабатывемой заготовки (1 Параметр включается явнвно из Параметров обрабатываемой заготовки)
        /// </summary>
        public ReferenceObject LinkedParObject
        {
            // Null when the link group is absent or nothing is linked; every Par* property below
            // depends on this.
            get { return TPStepProcLinksMode == null ? null : TPStepProcLinksMode.LinkedObject; }
        }

        /// <summary>
        /// Текст
        /// </summary>
        public StringParameter ParValue
        {
            // Direct cast, so an item lacking this text parameter or holding another type throws.
            get { return (StringParameter)ParameterValues[ProcessingModeParameters.ParValueText]; }
        }

        /// <summary>
        /// Число
        /// </summary>
        public DoubleParameter ParValueNumber
        {
            get { return (DoubleParameter)ParameterValues[ProcessingModeParameters.ParValueNumber]; }
        }

        /// <summary>
        /// Наименование параметра режима обработки
        /// </summary>
        public StringParameter ParName
        {
            // Read from the linked parameter object, not from this item; null when no parameter is
            // linked.
            get { return LinkedParObject == null ? null : (StringParameter)LinkedParObject.ParameterValues[ProcessingModesParameters.ParName]; }
        }

        /// <summary>
        /// Заголовок параметра режима обработки
        /// </summary>
        public StringParameter ParCaption
        {
            get { return LinkedParObject == null ? null : (StringParameter)LinkedParObject.ParameterValues[ProcessingModesParameters.ParCaption]; }
        }

        /// <summary>
        /// Тип параметра режима обработки
        /// </summary>
        public StringParameter ParType
        {
            get { return LinkedParObject == null ? null : (StringParameter)LinkedParObject.ParameterValues[ProcessingModesParameters.ParType]; }
        }

        /// <summary>
        /// Номер параметра режима обработки
        /// </summary>
        public Int32Parameter ParNumber
        {
            get { return LinkedParObject == null ? null : (Int32Parameter)LinkedParObject.ParameterValues[ProcessingModesParameters.ParNumber]; }
        }

        /// <summary>
        /// Входящая связь One-To-One к Единицам измерения
        /// </summary>
        public OneToOneLink TPStepProcessingModeLinksUnit
        {
            // Same guard as the mode link: null when this link group is absent.
            get { return Links.ToOne.LinkGroups.Find(ProcessingModeParameters.TPStepProcessingModeLinksUnit) == null ? null : Links.ToOne[ProcessingModeParameters.TPStepProcessingModeLinksUnit]; }
        }

        /// <summary>
        /// Ссылка на Единицы измерения
        /// </summary>
        public Unit TPStepProcessingModeUnit
        {
            get { return TPStepProcessingModeLinksUnit == null ? null : (Unit)TPStepProcessingModeLinksUnit.LinkedObject; }
            // Private and silent: without the unit link group the assignment is dropped with no
            // error.
            private set
            {
                if (TPStepProcessingModeLinksUnit != null)
                {
                    TPStepProcessingModeLinksUnit.SetLinkedObject(value);
                }
            }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Вызывается при удалении СТО.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            // The master object is notified after deletion so its derived parameter data reflect
            // the removed mode.
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// Вызывается после сохранения СТО в базе данных.
        /// </summary>
        /// <param name="isAdded">false, если значения сохранялись в базу в первый раз в существующий экземпляр объекта или true, если объект добавлялся в базу первый раз.</param>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            // Notified after every save, both for new and for existing records.
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Реализация интерфейсов
        #region IProcessingModeParametersProvider

        /// <summary>
        /// Свойство для доступа к наименованию параметра
        /// </summary>
        string IProcessingModeParametersProvider.Name { get { return ParName; } }

        /// <summary>
        /// Свойство для доступа к значению параметра
        /// </summary>
        string IProcessingModeParametersProvider.Value
        {
            // Returns the string parameter through its implicit conversion to string.
            get { return ParValue; }
            // Writes the text value only; the numeric value ParValueNumber is left unchanged.
            set { ParValue.Value = value; }
        }

        /// <summary>
        /// Свойство для доступа к наименованию единицы измерения
        /// </summary>
        string IProcessingModeParametersProvider.Unit
        {
            // An empty string, never null, when no unit is linked.
            get { return TPStepProcessingModeUnit != null ? TPStepProcessingModeUnit.Name : string.Empty; }
            set
            {
                UnitReference unitReference = Reference.Connection.References.Units;
                // Looks the unit up by exact name in the Units catalog of the same connection.
                Unit unit = unitReference.FindOne(unitReference.ParameterGroup.OneToOneParameters.Find(Unit.FieldKeys.Name), value);

                if (unit == null)
                {
                    // An unknown unit name is an error, not a silent skip.
                    throw new ArgumentException(string.Format("Справочник \"Единицы измерений\" не содержит объект с именем {0}.", value));
                }

                // Has no effect if this item has no unit link group (see the setter).
                TPStepProcessingModeUnit = unit;
            }
        }

        #endregion IProcessingModeParametersProvider

        #endregion Реализация интерфейсов
    }
}
