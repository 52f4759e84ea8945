/*
 * Class tree for the technology dependencies reference. Every class Guid produces a
 * TechnologyDependenciesType, and the class keyed by Keys.TechnologyDependenciesReferenceObject
 * can be looked up through the Find-based property.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyDependencies
{
    public class TechnologyDependenciesTypes : SpecialClassTree<TechnologyDependenciesType>
    {
        public class Keys
        {
            /// <summary>
            /// Ключ класса "Зависимости технологических объектов в техпроцессе"
            /// </summary>
            public static readonly Guid TechnologyDependenciesReferenceObject = new Guid("858286a6-81e2-4f33-93e5-cc88235035ea");
        }

        #region Constructors

        /// <summary>
        /// Internal, called from TechnologyDependenciesReference.Factory.CreateClassTree.
        /// </summary>
        internal TechnologyDependenciesTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored: every node in the tree is the same wrapper type.
        /// </summary>
        protected override TechnologyDependenciesType CreateClassObject(Guid classGuid)
        {
            return new TechnologyDependenciesType(this);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Ищет класс "Зависимости технологических объектов в техпроцессе" в дереве классов
        /// </summary>
        public TechnologyDependenciesType TechnologyDependenciesReferenceObject => Find(Keys.TechnologyDependenciesReferenceObject);
        #endregion
    }
}
