/*
 * Abstract base for objects that create, get, set and serialize BaseExtendedData for a procedure;
 * the constructor stores the procedure, and derived classes assign Connection.
 */
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    internal abstract class ExtendedDataProvider
    {
        public ExtendedDataProvider(ProcedureReferenceObject procedure)
        {
            Procedure = procedure;
        }

        public ServerConnection Connection { get; protected set; }

        public ProcedureReferenceObject Procedure { get; protected set; }

        internal abstract BaseExtendedData CreateExtendedData();

        internal abstract BaseExtendedData GetExtendedData();

        internal abstract string SerializeExtendedData(BaseExtendedData data);

        internal abstract void SetExtendedData(BaseExtendedData data);
    }
}
