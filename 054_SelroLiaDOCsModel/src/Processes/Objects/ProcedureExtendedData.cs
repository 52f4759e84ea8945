/*
 * Extended data tied to a procedure, carrying its connection, events, parameters and variables.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
  [Serializable]
  public sealed class ProcedureExtendedData : BaseExtendedData
  {
    public ProcedureExtendedData()
    {
    }

    public ProcedureExtendedData(ProcedureReferenceObject procedure)
        : base(procedure)
    {
      if (procedure == null)
        throw new ArgumentNullException(nameof(procedure));

      // The null check runs only after the base constructor has already received the procedure.
      Connection = procedure.Reference.Connection;
    }

    internal ProcedureExtendedData(ProcedureExtendedData data)
    {
      if (data == null)
        throw new ArgumentNullException(nameof(data));

      Connection = data.Connection;
      Procedure = data.Procedure;
      Events = data.Events;
      Parameters = data.Parameters;
      // Events and Parameters are assigned by reference, while Variables goes through Clone; a
      // null Variables stays null because of the null-conditional call.
      Variables = data.Variables?.Clone();
    }
  }
}
