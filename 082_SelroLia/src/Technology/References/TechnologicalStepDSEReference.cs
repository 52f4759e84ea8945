/*
 * Provides a reference whose every object is a TechnologicalStepDSE, created through the nested
 * Factory from a master parameter group. The factory builds the reference and its
 * TechnologicalStepDSETypeTree from that one group, Classes returns the tree with its specific
 * type, and CreateReferenceObjectForClass makes new objects bound to this reference.
 */
namespace SelroLia.Technology.References
{
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;

    /// <summary>
    /// Справочник "Технологические переходы. Состояния параметров"
    /// </summary>
    public class TechnologicalStepDSEReference : SpecialReference<TechnologicalStepDSE>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalStepDSEReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalStepDSEReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Nested so it can use the private constructor; the reference and its class tree it
        /// creates share one master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalStepDSEReference, TechnologicalStepDSETypeTree>
        {
            public Factory()
            {
            }

            /// <summary>
            /// The only shown way to create an instance, since the constructor is private.
            /// </summary>
            public override TechnologicalStepDSEReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalStepDSEReference(masterGroup);
            }

            public override TechnologicalStepDSETypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalStepDSETypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologicalStepDSETypeTree Classes
        {
            // The as-cast turns a tree of another type into null rather than an exception.
            get { return base.Classes as TechnologicalStepDSETypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalStepDSE CreateReferenceObjectForClass(ClassObject classObject)
        {
            // classObject is ignored: all classes here give the same object type.
            return new TechnologicalStepDSE(this);
        }

        #endregion
    }
}
