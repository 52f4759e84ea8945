/*
 * Special reference that holds TechnologicalStepVariableData objects for a master parameter group.
 * Because its constructor is private, callers obtain it from the nested Factory, which also builds
 * the matching class tree.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
    public class TechnologicalStepVariableDataReference : SelroLia.DOCs.Model.References.SpecialReference<TechnologicalStepVariableData>
    {
        #region Конструкторы
        /// <summary>
        /// Private, so only the nested Factory creates instances.
        /// </summary>
        private TechnologicalStepVariableDataReference(ParameterGroup masterGroup) : base(masterGroup) { }
        #endregion
        /// <summary>
        /// Деревья классов справочника "Переходы переменных данных техпроцесса"
        /// </summary>
        public new TechnologicalStepVariableDataTypes Classes => (TechnologicalStepVariableDataTypes)base.Classes;
        #region Создание объектов справочника
        /// <summary>
        /// Every class object yields a plain TechnologicalStepVariableData; classObject is unused.
        /// </summary>
        protected override TechnologicalStepVariableData CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalStepVariableData(this);
        }
        #endregion
        #region Фабричный класс
        /// <summary>
        /// Factory pairing a reference with its class tree for a master group.
        /// </summary>
        public class Factory : SelroLia.DOCs.Model.References.SpecialReferenceFactory<TechnologicalStepVariableDataReference, TechnologicalStepVariableDataTypes>
        {
            internal Factory() { }

            #region Создание и получение объектов
            // Создание сопутствующей ссылки
            public override TechnologicalStepVariableDataReference CreateReference(ParameterGroup masterGroup)
            {
                // New reference bound to masterGroup.
                return new TechnologicalStepVariableDataReference(masterGroup);
            }

            // Создание дерева классов специального справочника для выбранной мастер-группы
            public override TechnologicalStepVariableDataTypes CreateClassTree(ParameterGroup masterGroup)
            {
                // New class tree bound to masterGroup.
                return new TechnologicalStepVariableDataTypes(masterGroup);
            }
            #endregion
        }
        #endregion
    }
}
