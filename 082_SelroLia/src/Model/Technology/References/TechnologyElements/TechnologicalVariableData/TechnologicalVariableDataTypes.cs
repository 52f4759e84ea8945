using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    /// <summary>
    /// Классификатор типов объектов справочника вариативных данных.
    /// </summary>
    public class TechnologicalVariableDataTypes : SpecialClassTree<TechnologicalVariableDataType>
    {
        /// <summary>
        /// Ключи элементов классификатора типов объектов справочника вариативных данных.
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Вариативные данные операции
            /// </summary>
            public static readonly Guid OperationVariableData = new Guid("f3d01979-277d-4c8f-977e-29a1dd53003d");

            /// <summary>
            /// Вариативные данные перехода
            /// </summary>
            public static readonly Guid StepVariableData = new Guid("2b60aa3b-5be1-4531-98df-4aa36706f651");

            /// <summary>
            /// Вариативные данные ТП
            /// </summary>
            public static readonly Guid TechProcessVariableData = new Guid("8e0f0bcf-f382-4013-9e79-db5a7c9d5a4f");
        }

        /// <summary>
        /// Создать экземпляр класса, описывающего классификатор типов объектов справочника вариативных данных.
        /// </summary>
        internal TechnologicalVariableDataTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Вариативные данные операции
        /// </summary>
        public TechnologicalVariableDataType OperationVariableData
        {
            get
            {
                return Find(Keys.OperationVariableData);
            }
        }
        /// <summary>
        /// Вариативные данные перехода
        /// </summary>
        public TechnologicalVariableDataType StepVariableData
        {
            get
            {
                return Find(Keys.StepVariableData);
            }
        }

        /// <summary>
        /// Вариативные данные ТП
        /// </summary>
        public TechnologicalVariableDataType TechProcessVariableData
        {
            get
            {
                return Find(Keys.TechProcessVariableData);
            }
        }

        protected override TechnologicalVariableDataType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalVariableDataType(this);
        }
    }
}
