/*
 * Provides a reference whose objects are always TechnologicalStepEquipment instances, built
 * through the nested Factory from a master parameter group. The factory creates the reference and
 * its TechnologyStepEquipmentTypeTree from the same group, Classes exposes the tree with its
 * specific type, and CreateReferenceObjectForClass makes each new object bound to this reference.
 */
namespace SelroLia.Technology.References
{
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Links;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.Model.Technology.References;

    /// <summary>
    /// Справочник "Технологические переходы. Оборудование"
    /// </summary>
    public class TechnologicalStepEquipmentReference : SpecialReference<TechnologicalStepEquipment>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalStepEquipmentReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalStepEquipmentReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Declared inside the reference to reach its private constructor; reference and class tree
        /// are created over one shared master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalStepEquipmentReference, TechnologyStepEquipmentTypeTree>
        {
            public Factory()
            {
            }

            /// <summary>
            /// Instances come only from here, as the constructor is private.
            /// </summary>
            public override TechnologicalStepEquipmentReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalStepEquipmentReference(masterGroup);
            }

            public override TechnologyStepEquipmentTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyStepEquipmentTypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologyStepEquipmentTypeTree Classes
        {
            // Yields null instead of throwing if the base tree is not a
            // TechnologyStepEquipmentTypeTree.
            get { return base.Classes as TechnologyStepEquipmentTypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalStepEquipment CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Every class of this reference produces the same object type, regardless of
            // classObject.
            return new TechnologicalStepEquipment(this);
        }

        #endregion
    }
}
