/*
 * A nomenclature object kind adding only an internal constructor taking the nomenclature
 * reference.
 */
using SelroLia.DOCs.Model.Classes;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class Document : NomenclatureObject
    {
        internal Document(NomenclatureReference reference) : base(reference)
        {
        }
    }
}
