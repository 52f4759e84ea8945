/*
 * Provides the reference that holds certificate records. Its Factory creates the reference and its
 * class tree and names the parameters that are always loaded, and the reference builds a
 * Certificate object for each certificate class.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Certificate
{
    public class CertificateReference : SpecialReference<References.Certificate.Certificate>
    {
        new public class Factory : SpecialReferenceFactory<CertificateReference, CertificateTypes>
        {
            internal Factory() { }

            public override CertificateReference CreateReference(ParameterGroup masterGroup) => new CertificateReference(masterGroup);

            public override CertificateTypes CreateClassTree(ParameterGroup masterGroup) => new CertificateTypes(masterGroup);

            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                // These four are always added, whatever the settings hold. Hash and Algorithm are
                // read during CheckHashCode and OnSave, and Name is read in the delete error
                // message.
                settings.AddParameters(new[] 
                { 
                    References.Certificate.Certificate.FieldKeys.Algorithm,
                    References.Certificate.Certificate.FieldKeys.Hash,
                    References.Certificate.Certificate.FieldKeys.Name,
                    References.Certificate.Certificate.FieldKeys.Note
                });
            }
        }

        public static readonly Guid ReferenceId = SystemParameterGroups.Certificates;

        public CertificateReference(ServerConnection connection) : base(connection, ReferenceId) { }

        private CertificateReference(ParameterGroup masterGroup) : base(masterGroup) { }

        public new CertificateTypes Classes => (CertificateTypes)base.Classes;

        protected override References.Certificate.Certificate CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Classes that are not a CertificateType yield null; any CertificateType yields a new
            // Certificate bound to this reference.
            var currentClass = classObject as CertificateType;
            if (currentClass == null)
                return null;

            var type = currentClass.IsCertificate;

            return new References.Certificate.Certificate(this);
        }
    }
}
