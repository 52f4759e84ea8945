using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters
{
    /// <summary>
    /// Класс-обертка для справочника вариативных свойств.
    /// </summary>
    public class VariableDataParametersReference : SpecialReference<VariableDataParametersReferenceObject>
    {
        /// <summary>
        /// Класс, описывающий фабрику справочника.
        /// </summary>
        public class Factory : SpecialReferenceFactory<VariableDataParametersReference, VariableDataParametersTypes>
        {
            /// <summary>
            /// Создать справочник.
            /// </summary>
            /// <param name="masterGroup">Группа интерфейса мастера.</param>
            public override VariableDataParametersReference CreateReference(ParameterGroup masterGroup) => new VariableDataParametersReference(masterGroup);

            /// <summary>
            /// Создать классификатор.
            /// </summary>
            /// <param name="masterGroup">Группа интерфейса мастера.</param>
            public override VariableDataParametersTypes CreateClassTree(ParameterGroup masterGroup) => new VariableDataParametersTypes(masterGroup);
        }

        /// <summary>
        /// Идентификатор справочника.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("1996887f-2bff-4d94-bb96-0618919460f1");

        /// <summary>
        /// Создать экземпляр класса-оболочки для справочника вариативных свойств.
        /// </summary>
        /// <param name="masterGroup">группа параметров, интерфейс которой будет использоваться справочником.</param>
        private VariableDataParametersReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Классификатор справочника.
        /// </summary>
        public new VariableDataParametersTypes Classes
        {
            get
            {
                return (VariableDataParametersTypes)base.Classes;
            }
        }

        protected override VariableDataParametersReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var parameterType = classObject as VariableDataParametersType;

            if (parameterType == null)
                return null;

            if (parameterType.IsVariableDataParameterType)
                return new VariableDataParametersReferenceObject(this);

            return new VariableDataParametersReferenceObject(this);
        }
    }
}
