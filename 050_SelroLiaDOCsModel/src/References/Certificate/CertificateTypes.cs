/*
 * Holds the tree of certificate classes. Certificate finds the class by its key, and
 * CreateClassObject ignores the GUID it is given, creating a CertificateType for every class in
 * the tree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Certificate
{
    public class CertificateTypes : SpecialClassTree<CertificateType>
    {
        public new class Keys
        {
            public static readonly Guid Certificate = new Guid("8236b331-1208-4352-9cce-5f68b180c1e5");
        }

        internal CertificateTypes(ParameterGroup group) : base(group) { }

        public CertificateType Certificate => Find(Keys.Certificate);

        protected override CertificateType CreateClassObject(Guid classGuid) => new CertificateType(this);
    }
}
