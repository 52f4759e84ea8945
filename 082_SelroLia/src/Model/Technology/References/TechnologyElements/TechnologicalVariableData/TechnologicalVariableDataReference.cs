using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    /// <summary>
    /// Класс-обертка для справочника вариативных данных.
    /// </summary>
    public class TechnologicalVariableDataReference : SpecialReference<TechnologicalVariableDataReferenceObject>
    {
        /// <summary>
        /// Класс, описывающий фабрику справочника.
        /// </summary>
        public class Factory : SpecialReferenceFactory<TechnologicalVariableDataReference, TechnologicalVariableDataTypes>
        {
            /// <summary>
            /// Создать фабрику справочника.
            /// </summary>
            internal Factory()
            {
            }

            /// <summary>
            /// Создать справочник.
            /// </summary>
            /// <param name="masterGroup">Группа интерфейса мастера.</param>
            public override TechnologicalVariableDataReference CreateReference(ParameterGroup masterGroup) => new TechnologicalVariableDataReference(masterGroup);

            /// <summary>
            /// Создать классификатор.
            /// </summary>
            /// <param name="masterGroup">Группа интерфейса мастера.</param>
            public override TechnologicalVariableDataTypes CreateClassTree(ParameterGroup masterGroup) => new TechnologicalVariableDataTypes(masterGroup);
        }

        /// <summary>
        /// Идентификатор справочника.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("d2dc7c26-47b1-4b45-9389-e320987642e5");

        /// <summary>
        /// Создать экземпляр класса-оболочки для справочника вариативных данных.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        public TechnologicalVariableDataReference(ServerConnection connection) : base(connection, ReferenceId)
        {
        }

        /// <summary>
        /// Создать экземпляр класса-оболочки для справочника вариативных данных.
        /// </summary>
        /// <param name="masterGroup">группа параметров, интерфейс которой будет использоваться справочником.</param>
        private TechnologicalVariableDataReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Классификатор справочника.
        /// </summary>
        public new TechnologicalVariableDataTypes Classes
        {
            get
            {
                return (TechnologicalVariableDataTypes)base.Classes;
            }
        }

        protected override TechnologicalVariableDataReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var variableDataType = classObject as TechnologicalVariableDataType;

            if (variableDataType == null)
                return null;

            if (variableDataType.IsTechProcessVariableData)
                return new TechProcessVariableDataReferenceObject(this);

            if (variableDataType.IsStepVariableData)
                return new StepVariableDataReferenceObject(this);

            if (variableDataType.IsOperationVariableData)
                return new OperationVariableDataReferenceObject(this);

            return new TechnologicalVariableDataReferenceObject(this);
        }
    }
}
