/*
 * Special reference that holds TechnologicalProcessVariableData objects for a master parameter
 * group. The constructor is private, so creation goes through the nested Factory, which pairs each
 * reference with a TechnologicalProcessVariableDataTypes class tree built from the same master
 * group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
    public class TechnologicalProcessVariableDataReference : SelroLia.DOCs.Model.References.SpecialReference<TechnologicalProcessVariableData>
    {
        #region Конструкторы
        /// <summary>
        /// Private, so the nested Factory is the only way to construct the reference.
        /// </summary>
        private TechnologicalProcessVariableDataReference(ParameterGroup masterGroup) : base(masterGroup) { }
        #endregion
        /// <summary>
        /// Деревья классов справочника "Варианты переменных данных техпроцесса"
        /// </summary>
        public new TechnologicalProcessVariableDataTypes Classes => (TechnologicalProcessVariableDataTypes)base.Classes;
        #region Создание объектов справочника
        /// <summary>
        /// classObject is not inspected: every class yields a plain
        /// TechnologicalProcessVariableData.
        /// </summary>
        protected override TechnologicalProcessVariableData CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalProcessVariableData(this);
        }
        #endregion
        #region Фабричный класс
        /// <summary>
        /// Creates the reference and its class tree for a master group.
        /// </summary>
        public class Factory : SelroLia.DOCs.Model.References.SpecialReferenceFactory<TechnologicalProcessVariableDataReference, TechnologicalProcessVariableDataTypes>
        {
            internal Factory() { }

            #region Создание и получение объектов
            // Создание сопутствующей ссылки
            public override TechnologicalProcessVariableDataReference CreateReference(ParameterGroup masterGroup)
            {
                // Returns a new reference bound to masterGroup.
                return new TechnologicalProcessVariableDataReference(masterGroup);
            }

            // Создание дерева классов специального справочника для выбранной мастер-группы
            public override TechnologicalProcessVariableDataTypes CreateClassTree(ParameterGroup masterGroup)
            {
                // Returns a new class tree bound to the same masterGroup.
                return new TechnologicalProcessVariableDataTypes(masterGroup);
            }
            #endregion
        }
        #endregion
    }
}
