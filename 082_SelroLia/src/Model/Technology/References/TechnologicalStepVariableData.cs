/*
 * Models one record of per-step variable data: a name, the doubles TB and To, and a DSE group
 * identifier, each read by Guid through the indexer. The nested Parameters class builds the DSE
 * group field as a DSEGroupParameter. TechnologicalOperationVariableData.OnDelete compares this
 * parameter's Guid value when it removes step data for a deleted operation record.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
    public class TechnologicalStepVariableData : SelroLia.DOCs.Model.References.SpecialReferenceObject<TechnologicalStepVariableDataReference>
    {
        #region Ключи
        /// <summary>
        /// Parameter Guids for the indexer lookups. The DSEGroupId key is separate from the
        /// operation-level one.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("78c200b5-d835-4e30-a431-857d8e807375");
            public static readonly Guid TB = new Guid("3f133535-cd9d-4bee-a799-89f614ee2cbb");
            public static readonly Guid To = new Guid("e10fbf61-cfd9-4022-8970-179566a1e899");
            /// <summary>
            /// Идентификатор выбранного варианта схемы ДСЕ
            /// </summary>
            public static readonly Guid DSEGroupId = new Guid("bdadfe36-9092-4ff0-a6c0-3fd5ce1f8eb6");
        }
        #endregion

        /// <summary>
        /// Internal constructor, called by TechnologicalStepVariableDataReference when it creates
        /// objects.
        /// </summary>
        internal TechnologicalStepVariableData(TechnologicalStepVariableDataReference reference) : base(reference) { }

        #region Поля
        /// <summary>
        /// Тип объекта
        /// </summary>
        public new TechnologicalStepVariableDataType Class => (TechnologicalStepVariableDataType)base.Class;

        #region Параметры

        /// <summary>
        /// Наименование
        /// </summary>
        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        /// <summary>
        /// The cast throws InvalidCastException if the parameter stored under the TB key is not a
        /// DoubleParameter.
        /// </summary>
        public DoubleParameter TB => (DoubleParameter)this[FieldKeys.TB];

        public DoubleParameter To => (DoubleParameter)this[FieldKeys.To];

        /// <summary>
        /// Идентификатор выбранного варианта схемы ДСЕ
        /// </summary>
        public DSEGroupParameter DSEGroupId => (DSEGroupParameter)this[FieldKeys.DSEGroupId];

        #endregion

        #endregion

        /// <summary>
        /// Returns the nested Parameters collection, so its CreateParameter override is used.
        /// </summary>
        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters(this);
        }

        #region Параметры объекта
        /// <summary>
        /// Параметры объекта "Переходы переменных данных техпроцесса"
        /// </summary>
        private class Parameters : ReferenceObjectParameters
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            public Parameters(TechnologicalStepVariableData owner) : base(owner) { }

            /// <summary>
            /// Создание параметра
            /// </summary>
            protected override Parameter CreateParameter(ParameterInfo info)
            {
                // Only the DSE group field is built as a DSEGroupParameter. The DSEGroupId
                // property's cast depends on this; every other field falls through to the base.
                if (info.Guid == FieldKeys.DSEGroupId)
                    return new DSEGroupParameter(this, info);
                return base.CreateParameter(info);
            }
        }
        #endregion
    }
}
