using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters

{
    /// <summary>
    /// Класс, описывающий тип, к которому принадлежит объект справочника вариативных свойств.
    /// </summary>
    public class VariableDataParametersType : ClassObject
    {
        /// <summary>
        /// Создать экземпляр класса, описывающего тип объекта справочника вариативных свойств.
        /// </summary>
        /// 
        /// <param name="owner">Владелец.</param>
        internal VariableDataParametersType(VariableDataParametersTypes owner) : base(owner)
        {
        }

        /// <summary>
        /// Классификатор типов объектов справочника вариативных свойств.
        /// </summary>
        public new VariableDataParametersTypes Classes
        {
            get
            {
                return (VariableDataParametersTypes)base.Classes;
            }
        }

        /// <summary>
        /// Вариативное свойство ТП
        /// </summary>
        public bool IsVariableDataParameterType
            => IsInherit(VariableDataParametersTypes.Keys.VariableDataParameterType);
    }
}
