/*
 * Special reference that holds TechnologicalOperationVariableData objects for a master parameter
 * group. Its constructor is private, so instances come from the nested Factory, which builds both
 * the reference and its class tree for a given master group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
    public class TechnologicalOperationVariableDataReference : SelroLia.DOCs.Model.References.SpecialReference<TechnologicalOperationVariableData>
    {
        #region Конструкторы
        /// <summary>
        /// Private, so only the nested Factory can construct the reference.
        /// </summary>
        private TechnologicalOperationVariableDataReference(ParameterGroup masterGroup) : base(masterGroup) { }
        #endregion
        /// <summary>
        /// Деревья классов справочника "Операции переменных данных техпроцесса"
        /// </summary>
        public new TechnologicalOperationVariableDataTypes Classes => (TechnologicalOperationVariableDataTypes)base.Classes;
        #region Создание объектов справочника
        /// <summary>
        /// Ignores classObject: every class in the tree yields the same object type.
        /// </summary>
        protected override TechnologicalOperationVariableData CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalOperationVariableData(this);
        }
        #endregion
        #region Фабричный класс
        /// <summary>
        /// Produces the reference and its class tree from the same master group.
        /// </summary>
        public class Factory : SelroLia.DOCs.Model.References.SpecialReferenceFactory<TechnologicalOperationVariableDataReference, TechnologicalOperationVariableDataTypes>
        {
            internal Factory() { }

            #region Создание и получение объектов
            // Создание сопутствующей ссылки
            public override TechnologicalOperationVariableDataReference CreateReference(ParameterGroup masterGroup)
            {
                // Builds the reference around the master group passed in.
                return new TechnologicalOperationVariableDataReference(masterGroup);
            }

            // Создание дерева классов специального справочника для выбранной мастер-группы
            public override TechnologicalOperationVariableDataTypes CreateClassTree(ParameterGroup masterGroup)
            {
                // Builds the class tree for that same master group.
                return new TechnologicalOperationVariableDataTypes(masterGroup);
            }
            #endregion
        }
        #endregion
    }
}
