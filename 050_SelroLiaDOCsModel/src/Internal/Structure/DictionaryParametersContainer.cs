/*
 * Stores parameters sparsely in a dictionary keyed by index, for collections where most slots stay
 * empty. Any index is accepted, and a missing key reads as null instead of throwing. For that
 * reason enlarging is never needed. Count reports stored entries, while ArrayParametersContainer
 * reports capacity.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal sealed class DictionaryParametersContainer : IParametersContainer
    {
        public DictionaryParametersContainer(int capacity)
        {
            // Capacity is only an initial sizing hint and limits neither the keys nor the number
            // of entries.
            _parameters = new Dictionary<int, Parameter>(capacity);
        }

        private DictionaryParametersContainer(Dictionary<int, Parameter> parameters)
        {
            _parameters = parameters;
        }

        public int Count => _parameters.Count;

        public bool CheckIndex(int index)
        {
            // Every index fits a dictionary, so no bound is checked.
            return true;
        }

        public bool Contains(int index)
        {
            return _parameters.ContainsKey(index);
        }

        public IEnumerable<Parameter> GetLoaded()
        {
            return _parameters.Values;
        }

        public Parameter Get(int index)
        {
            // A missing index returns null, matching the array container's result for an empty
            // slot in range.
            return _parameters.TryGetValue(index, out Parameter parameter) ? parameter : null;
        }

        public void Set(int index, Parameter parameter)
        {
            // Overwrites any existing entry at the index.
            _parameters[index] = parameter;
        }

        public void Clear(int index)
        {
            // Removes the key, so Count drops by one, while Clear on the array container leaves
            // Count unchanged.
            _parameters.Remove(index);
        }

        public IParametersContainer Clone(ParameterCollection other)
        {
            Dictionary<int, Parameter> parameters = new Dictionary<int, Parameter>(_parameters.Count);
            foreach (KeyValuePair<int, Parameter> pair in _parameters)
                parameters.Add(pair.Key, pair.Value.Clone(other));
            return new DictionaryParametersContainer(parameters);
        }

        public bool TryEnlarge(int size, out IParametersContainer container)
        {
            // Always refuses, because any index is already storable and no larger container is
            // needed.
            container = null;
            return false;
        }

        private readonly Dictionary<int, Parameter> _parameters;
    }
}
