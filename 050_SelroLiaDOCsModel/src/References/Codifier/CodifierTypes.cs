/*
 * Class tree for codifier types: CodifierTypes builds a CodifierType for each class it is asked to
 * create, exposes the root codifier type found by its key, and IsCodifier tells whether a type
 * inherits from that root.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier
{
    public class CodifierType : ClassObject
    {
        internal CodifierType(CodifierTypes owner) : base(owner)
        {
        }

        public new CodifierTypes Classes
        {
            get { return (CodifierTypes)base.Classes; }
        }
        public bool IsCodifier
        {
            get { return IsInherit(CodifierTypes.Keys.Codifier); }
        }
    }

    public class CodifierTypes : SpecialClassTree<CodifierType>
    {
        public class Keys
        {
            public static readonly Guid Codifier = new Guid("59774c43-ea2e-404a-ad91-0c1cfc0b4bb9");
        }

        internal CodifierTypes(ParameterGroup group) : base(group)
        {
        }
        public CodifierType Codifier
        {
            get { return Find(Keys.Codifier); }
        }

        /// <summary>
        /// The guid is not used, so every class in this tree is a plain CodifierType.
        /// </summary>
        protected override CodifierType CreateClassObject(Guid classGuid)
        {
            return new CodifierType(this);
        }
    }
}
