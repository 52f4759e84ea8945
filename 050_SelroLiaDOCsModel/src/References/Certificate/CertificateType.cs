/*
 * Represents a certificate class, where IsCertificate checks inheritance from the Certificate key.
 * GetCertificates scans the loaded certificate objects and keeps only those whose class is exactly
 * this one, so objects of subclasses are left out.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Certificate
{
    public class CertificateType : ClassObject
    {
        internal CertificateType(CertificateTypes owner) : base(owner) { }

        public bool IsCertificate => IsInherit(CertificateTypes.Keys.Certificate);

        public new CertificateTypes Classes => (CertificateTypes)base.Classes;


        public List<References.Certificate.Certificate> GetCertificates()
        {
            return MainGroup.Connection.References.Certificates.Objects.AsList.Where(u=>u.Class == this).ToList();
        }
    }
}
