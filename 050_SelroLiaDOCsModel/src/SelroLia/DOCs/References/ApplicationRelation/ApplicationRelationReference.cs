/*
 * Ties an application-relation reference to its class tree. The nested Factory builds both the
 * reference and an ApplicationRelationTypes tree from the same master parameter group. Classes
 * exposes that tree with its concrete type. Objects are built only for ApplicationRelationType
 * classes.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;

namespace SelroLia.DOCs.References.ApplicationRelation
{
    public class ApplicationRelationReference : SpecialReference<ApplicationRelationReferenceObject>
    {
        public class Factory : SpecialReferenceFactory<ApplicationRelationReference, ApplicationRelationTypes>
        {
            /// <summary>
            /// The internal constructor means only this assembly can create the factory.
            /// </summary>
            internal Factory()
            {
            }

            public override ApplicationRelationReference CreateReference(ParameterGroup masterGroup)
            {
                return new ApplicationRelationReference(masterGroup);
            }

            public override ApplicationRelationTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ApplicationRelationTypes(masterGroup);
            }
        }

        ApplicationRelationReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new ApplicationRelationTypes Classes
        {
            get { return (ApplicationRelationTypes)base.Classes; }
        }

        /// <summary>
        /// Returns null when the class is not an ApplicationRelationType, including when
        /// classObject is null, so no object is built for a foreign class.
        /// </summary>
        protected override ApplicationRelationReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            ApplicationRelationType classObjectType = classObject as ApplicationRelationType;

            if (classObjectType == null)
                return null;

            return new ApplicationRelationReferenceObject(this);
        }
    }
}
