/*
 * Provides the reference whose objects are ChangedParameterObject entries. Its nested Factory
 * builds both the reference and its ChangedParameterTypes class tree from the same master
 * parameter group. The private constructor means only that factory creates instances.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class ChangedParametersReference : SpecialReference<ChangedParameterObject>
	{
        #region - Конструкторы -

        private ChangedParametersReference(ParameterGroup group)
            : base(group)
        {
        }

        #endregion

        #region - SpecialReference -

        /// <summary>
        /// Returns a new entry only for ChangedParameterType classes; any other class yields null.
        /// </summary>
        protected override ChangedParameterObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            ChangedParameterObject result = null;

            if (classObject is ChangedParameterType)
                result = new ChangedParameterObject(this);

            return result;
        }

        #endregion

        #region - Классы -

        /// <summary>
        /// Uses an as-cast, so this is null if the base class tree is some other type.
        /// </summary>
        public ChangedParameterTypes Classes
        {
            get { return base.Classes as ChangedParameterTypes; }
        }

        #endregion

        #region Nested type: Factory

        internal class Factory : SpecialReferenceFactory<ChangedParametersReference, ChangedParameterTypes>
        {
            public override ChangedParametersReference CreateReference(ParameterGroup masterGroup)
            {
                return new ChangedParametersReference(masterGroup);
            }

            public override ChangedParameterTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ChangedParameterTypes(masterGroup);
            }
        }

        #endregion
    }
}
