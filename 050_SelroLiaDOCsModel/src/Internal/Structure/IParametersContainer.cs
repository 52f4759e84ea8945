/*
 * Declares index-based storage for a parameter collection's loaded parameters, implemented by the
 * array and dictionary containers, which can be swapped when capacity must grow.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal interface IParametersContainer
    {
        int Count { get; }

        bool CheckIndex(int index);

        bool Contains(int index);

        IEnumerable<Parameters.Parameter> GetLoaded();

        Parameters.Parameter Get(int index);

        void Set(int index, Parameters.Parameter parameter);

        void Clear(int index);

        IParametersContainer Clone(Parameters.ParameterCollection other);

        /// <summary>
        /// On success the caller must use the returned container, because the current one is left
        /// unchanged.
        /// </summary>
        bool TryEnlarge(int size, out IParametersContainer container);
    }
}
