/*
 * Provides a reference whose objects are always TechnologicalProcessEquipment instances, created
 * through the nested Factory from a master parameter group. The factory builds the reference and
 * its TechnologyProcessEquipmentTypeTree from that same group, Classes exposes the tree with its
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
    /// Справочник "Технологические процессы. Оборудование"
    /// </summary>
    public class TechnologicalProcessEquipmentReference : SpecialReference<TechnologicalProcessEquipment>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalProcessEquipmentReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalProcessEquipmentReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Nested so it may call the private constructor; the reference and its class tree are
        /// built over one shared master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalProcessEquipmentReference, TechnologyProcessEquipmentTypeTree>
        {
            public Factory()
            {
            }

            /// <summary>
            /// Instances are created only through this method, as the constructor is private.
            /// </summary>
            public override TechnologicalProcessEquipmentReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessEquipmentReference(masterGroup);
            }

            public override TechnologyProcessEquipmentTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyProcessEquipmentTypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologyProcessEquipmentTypeTree Classes
        {
            // Returns null, not an exception, if the base tree is not a
            // TechnologyProcessEquipmentTypeTree.
            get { return base.Classes as TechnologyProcessEquipmentTypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalProcessEquipment CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Whatever class is passed, one object type results, tied to this reference.
            return new TechnologicalProcessEquipment(this);
        }

        #endregion
    }
}
