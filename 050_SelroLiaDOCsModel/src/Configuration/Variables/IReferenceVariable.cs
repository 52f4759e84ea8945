/*
 * Lets a variable expose a Guid for its reference that callers can both read and set.
 */
using System;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public interface IReferenceVariable
    {
        Guid ReferenceGuid { get; set; }
    }
}
