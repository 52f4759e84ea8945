/*
 * Provides a reference whose objects are always TechnologicalOperationDSE instances, created
 * through the nested Factory. The factory pairs each reference with a
 * TechnologicalOperationDSETypeTree built from the same master parameter group, Classes reads that
 * tree back with its specific type, and CreateReferenceObjectForClass produces new objects for it.
 */
namespace SelroLia.Technology.References
{
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;

    /// <summary>
    /// Справочник "Технологические операции. Состояния параметров"
    /// </summary>
    public class TechnologicalOperationDSEReference : SpecialReference<TechnologicalOperationDSE>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalOperationDSEReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalOperationDSEReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Nested inside the reference so it can call the private constructor; both creation
        /// methods take the same master group, so the reference and its class tree describe one
        /// parameter group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalOperationDSEReference, TechnologicalOperationDSETypeTree>
        {
            public Factory()
            {
            }

            public override TechnologicalOperationDSEReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationDSEReference(masterGroup);
            }

            public override TechnologicalOperationDSETypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationDSETypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologicalOperationDSETypeTree Classes
        {
            // The as-cast yields null instead of throwing when the base tree is of another type.
            get { return base.Classes as TechnologicalOperationDSETypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalOperationDSE CreateReferenceObjectForClass(ClassObject classObject)
        {
            // The class argument is not consulted: every class of this reference gives the same
            // object type, bound to this reference.
            return new TechnologicalOperationDSE(this);
        }

        #endregion
    }
}
