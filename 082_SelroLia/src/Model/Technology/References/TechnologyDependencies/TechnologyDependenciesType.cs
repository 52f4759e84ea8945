using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyDependencies
{
    /// <summary>
    /// Class object of the dependencies reference. Its IsTechnologyDependenciesReferenceObject test
    /// checks inheritance from the dependencies class key.
    /// </summary>
    public class TechnologyDependenciesType : ClassObject
    {
        #region Constructors

        internal TechnologyDependenciesType(TechnologyDependenciesTypes owner) : base(owner)
        {
        }

        #endregion

        /// <summary>
        /// Деревья классов
        /// </summary>
        public new TechnologyDependenciesTypes Classes => (TechnologyDependenciesTypes)base.Classes;

        /// <summary>
        /// Объект является экземпляром Класса "Зависимости технологических объектов в техпроцессе"
        /// </summary>
        public bool IsTechnologyDependenciesReferenceObject => IsInherit(TechnologyDependenciesTypes.Keys.TechnologyDependenciesReferenceObject);
    }
}
