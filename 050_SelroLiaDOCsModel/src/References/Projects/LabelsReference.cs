/*
 * Labels reference whose objects are created per class: a class that is a LabelType gets a
 * LabelReferenceObject, and any other class gets null. The constructor is private, so instances
 * come through the nested Factory, which also builds the matching LabelTypes class tree from the
 * same master group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class LabelsReference : SpecialReference<LabelReferenceObject>
    {
        private LabelsReference( ParameterGroup masterGroup )
            : base( masterGroup )
        {
        }

        protected override LabelReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
        {
            if ( classObject is LabelType )
                return new LabelReferenceObject( this );

            return null;
        }

        public new ResourceLinkTypes Classes
        {
            get => base.Classes as ResourceLinkTypes;
        }

        internal class Factory : SpecialReferenceFactory<LabelsReference, LabelTypes>
        {
            public override LabelsReference CreateReference( ParameterGroup masterGroup )
            {
                return new LabelsReference( masterGroup );
            }

            public override LabelTypes CreateClassTree( ParameterGroup masterGroup )
            {
                return new LabelTypes( masterGroup );
            }
        }
    }
}
