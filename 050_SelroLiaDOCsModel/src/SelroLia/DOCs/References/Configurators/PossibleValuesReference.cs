/*
 * Reference holding PossibleValue objects. It turns each class of its PossibleValuesTypes tree
 * into a PossibleValue and returns null for any other class. The nested Factory, whose constructor
 * is internal, creates the reference and its class tree from the same master group.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Configurators
{
    public class PossibleValuesReference : SpecialReference<PossibleValue>
    {
        private PossibleValuesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new PossibleValuesTypes Classes
        {
            get => (PossibleValuesTypes) base.Classes;
        }

        /// <summary>
        /// Any PossibleValueType class yields a PossibleValue, and a foreign class yields null.
        /// </summary>
        protected override PossibleValue CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is PossibleValueType))
                return null;

            return new PossibleValue(this);
        }

        public class Factory : SpecialReferenceFactory<PossibleValuesReference, PossibleValuesTypes>
        {
            internal Factory()
            {
            }

            public override PossibleValuesReference CreateReference(ParameterGroup masterGroup)
            {
                return new PossibleValuesReference(masterGroup);
            }

            public override PossibleValuesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new PossibleValuesTypes(masterGroup);
            }
        }
    }
}
