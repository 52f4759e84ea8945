/*
 * Provides a reference whose every object is a TechnologicalOperationEquipment, built through the
 * nested Factory from a master parameter group. The factory creates both the reference and its
 * TechnologyOperationEquipmentTypeTree from that one group, Classes returns the tree with its
 * specific type, and CreateReferenceObjectForClass makes new objects bound to this reference.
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
    /// Справочник "Технологические операции. Оборудование"
    /// </summary>
    public class TechnologicalOperationEquipmentReference : SpecialReference<TechnologicalOperationEquipment>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalOperationEquipmentReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalOperationEquipmentReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Declared inside the reference so it can reach the private constructor; the reference and
        /// the class tree it creates share one master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalOperationEquipmentReference, TechnologyOperationEquipmentTypeTree>
        {
            public Factory()
            {
            }

            /// <summary>
            /// The only path to a new instance shown here, since the constructor is private.
            /// </summary>
            public override TechnologicalOperationEquipmentReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationEquipmentReference(masterGroup);
            }

            public override TechnologyOperationEquipmentTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyOperationEquipmentTypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologyOperationEquipmentTypeTree Classes
        {
            // An as-cast, so a base tree of another type gives null rather than an exception.
            get { return base.Classes as TechnologyOperationEquipmentTypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalOperationEquipment CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Ignores classObject, so all classes of this reference produce the same object type.
            return new TechnologicalOperationEquipment(this);
        }

        #endregion
    }
}
