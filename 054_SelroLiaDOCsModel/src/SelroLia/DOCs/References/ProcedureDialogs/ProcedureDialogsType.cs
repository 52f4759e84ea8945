/*
 * Class of a procedure dialog record. IsProcedureDialog is true when the class inherits from the
 * procedure dialog key defined in ProcedureDialogsTypes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProcedureDialogs
{
    public class ProcedureDialogsType : ClassObject
    {
        internal ProcedureDialogsType(ProcedureDialogsTypes owner) : base(owner)
        {
        }

        public new ProcedureDialogsTypes Classes => (ProcedureDialogsTypes)base.Classes;

        public bool IsProcedureDialog => IsInherit(ProcedureDialogsTypes.Keys.ProcedureDialog);
    }
}
