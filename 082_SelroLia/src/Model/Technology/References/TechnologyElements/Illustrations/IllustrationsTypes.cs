/*
 * Class tree of the illustrations reference. The Illustrations property uses Find to look up the
 * class with the Illustrations key.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.Illustrations
{
    public class IllustrationsTypes : SpecialClassTree<IllustrationsType>
    {
        public class Keys
        {
            public static readonly Guid Illustrations = new Guid("7e0635be-14d5-45f7-bc02-9199435ab0b0");
        }

        internal IllustrationsTypes(ParameterGroup group) : base(group)
        {
        }

        public IllustrationsType Illustrations
        {
            get
            {
                return Find(Keys.Illustrations);
            }
        }

        protected override IllustrationsType CreateClassObject(Guid classGuid)
        {
            // classGuid is not used, so every class in this tree becomes an IllustrationsType. The
            // reference's cast in CreateReferenceObjectForClass depends on this.
            return new IllustrationsType(this);
        }
    }
}
