using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
    /// <summary>
    /// Класс, описывающий тип, к которому принадлежит объект справочника вариативных данных.
    /// </summary>
    public class TechnologicalVariableDataType : ClassObject
    {
        /// <summary>
        /// Создать экземпляр класса, описывающего тип объекта справочника вариативных данных.
        /// </summary>
        /// 
        /// <param name="owner">Владелец.</param>
        internal TechnologicalVariableDataType(TechnologicalVariableDataTypes owner) : base(owner)
        {
        }

        /// <summary>
        /// Классификатор типов объектов справочника вариативных данных.
        /// </summary>
        public new TechnologicalVariableDataTypes Classes
        {
            get
            {
                return (TechnologicalVariableDataTypes)base.Classes;
            }
        }

        /// <summary>
        /// Вариативные данные операции
        /// </summary>
        public bool IsOperationVariableData
            => IsInherit(TechnologicalVariableDataTypes.Keys.OperationVariableData);

        /// <summary>
        /// Вариативные данные перехода
        /// </summary>
        public bool IsStepVariableData
            => IsInherit(TechnologicalVariableDataTypes.Keys.StepVariableData);

        /// <summary>
        /// Вариативные данные ТП
        /// </summary>
        public bool IsTechProcessVariableData
            => IsInherit(TechnologicalVariableDataTypes.Keys.TechProcessVariableData);
    }
}
