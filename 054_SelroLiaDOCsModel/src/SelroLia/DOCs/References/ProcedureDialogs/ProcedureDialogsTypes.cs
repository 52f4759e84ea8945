/*
 * Class tree for procedure dialogs that creates a ProcedureDialogsType for every class GUID it is
 * given. It exposes the procedure dialog class, found by its fixed key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProcedureDialogs
{
    public class ProcedureDialogsTypes : SpecialClassTree<ProcedureDialogsType>
    {
        internal ProcedureDialogsTypes(ParameterGroup group) : base(group)
        {
        }

        public ProcedureDialogsType ProcedureDialog => Find(Keys.ProcedureDialog);

        public class Keys
        {
            public static readonly Guid ProcedureDialog = new Guid("A60874E2-D946-4A1A-88C1-AA95FD2FFB73");
        }

        protected override ProcedureDialogsType CreateClassObject(Guid classGuid)
        {
            return new ProcedureDialogsType(this);
        }
    }
}
