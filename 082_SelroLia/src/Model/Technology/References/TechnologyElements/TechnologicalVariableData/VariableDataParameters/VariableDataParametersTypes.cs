using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters
{
    /// <summary>
    /// Классификатор типов объектов справочника вариативных свойств.
    /// </summary>
    public class VariableDataParametersTypes : SpecialClassTree<VariableDataParametersType>
    {
        /// <summary>
        /// Ключи элементов классификатора типов объектов справочника вариативных свойств.
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Вариативное свойство
            /// </summary>
            public static readonly Guid VariableDataParameterType = new Guid("bd7ce7dc-c459-4538-82f5-25984251e1c0");
        }

        /// <summary>
        /// Создать экземпляр класса, описывающего классификатор типов объектов справочника вариативных свойств.
        /// </summary>
        internal VariableDataParametersTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Вариативное свойство
        /// </summary>
        public VariableDataParametersType FDdf
        {
            get
            {
                return Find(Keys.VariableDataParameterType);
            }
        }

        protected override VariableDataParametersType CreateClassObject(Guid classGuid)
        {
            return new VariableDataParametersType(this);
        }
    }
}
