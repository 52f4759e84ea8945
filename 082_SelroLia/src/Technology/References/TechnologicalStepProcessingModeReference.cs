/*
 * Provides the reference for TechnologicalStepProcessingMode objects, created only through the
 * nested Factory from a master parameter group. The factory builds the reference and its
 * TechnologyStepProcessingModeTypeTree from that one group, Classes reads the tree back with its
 * specific type, and CreateReferenceObjectForClass always makes a TechnologicalStepProcessingMode
 * bound to this reference.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Справочник "Режимы обработки технологических переходов"
    /// </summary>
    public class TechnologicalStepProcessingModeReference : SpecialReference<TechnologicalStepProcessingMode>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalStepProcessingModeReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalStepProcessingModeReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Nested so it may call the private constructor; the reference and its class tree describe
        /// the same master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalStepProcessingModeReference, TechnologyStepProcessingModeTypeTree>
        {
            public Factory()
            {
            }

            /// <summary>
            /// The only shown entry point for a new instance, since the constructor is private.
            /// </summary>
            public override TechnologicalStepProcessingModeReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalStepProcessingModeReference(masterGroup);
            }

            public override TechnologyStepProcessingModeTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyStepProcessingModeTypeTree(masterGroup);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologyStepProcessingModeTypeTree Classes
        {
            // An as-cast, so a base tree of another type yields null rather than an exception.
            get { return base.Classes as TechnologyStepProcessingModeTypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый ReferenceObject</returns>
        protected override TechnologicalStepProcessingMode CreateReferenceObjectForClass(ClassObject classObject)
        {
            // The passed class is not examined; one object type results for all classes.
            return new TechnologicalStepProcessingMode(this);
        }

        #endregion
    }
}
