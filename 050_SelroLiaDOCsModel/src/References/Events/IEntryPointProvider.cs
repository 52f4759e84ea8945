/*
 * Supplies the entry points one source offers, as a sequence.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Events
{
    public interface IEntryPointProvider
    {
        IEnumerable<IEntryPoint> GetEntryPoints();
    }
}
