/*
 * Stores Parameter objects by integer index, with per-index checks, get, set and clear. Clone
 * takes a ParameterCollection, and TryEnlarge hands back a container for a given size through an
 * out parameter.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    interface IParametersContainer
    {
        int Count { get; }
        bool CheckIndex(int index);
        bool Contains(int index);
        IEnumerable<Parameter> GetLoaded();
        Parameter Get(int index);
        void Set(int index, Parameter parameter);
        void Clear(int index);

        IParametersContainer Clone(ParameterCollection other);
        bool TryEnlarge(int size, out IParametersContainer container);
    }
}
