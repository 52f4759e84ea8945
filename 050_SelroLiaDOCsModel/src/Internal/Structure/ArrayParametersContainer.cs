/*
 * Stores a collection's parameters in a fixed-length array indexed by position, where a null slot
 * means the parameter at that index is not loaded. The array never resizes in place. TryEnlarge
 * builds a new container around a larger copy, and the caller must switch to the returned
 * instance. Clone gives the new owning collection its own parameter objects, while TryEnlarge
 * reuses the same ones.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using System.Linq;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal sealed class ArrayParametersContainer : IParametersContainer
    {
        public ArrayParametersContainer(int count)
        {
            _parameters = new Parameter[count];
        }

        private ArrayParametersContainer(Parameter[] parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Count is the number of slots, loaded or not, unlike the dictionary container, which
        /// counts stored entries.
        /// </summary>
        public int Count => _parameters.Length;

        public bool CheckIndex(int index)
        {
            // Only compares against the array length: with 10 slots, index 9 returns true and 10
            // returns false.
            return index < _parameters.Length;
        }

        public bool Contains(int index)
        {
            // Indexes the array directly, so an index at or past Count throws instead of returning
            // false.
            return _parameters[index] != null;
        }

        public IEnumerable<Parameter> GetLoaded()
        {
            return _parameters.Where(p => p != null);
        }

        public Parameter Get(int index)
        {
            return _parameters[index];
        }

        public void Set(int index, Parameter parameter)
        {
            _parameters[index] = parameter;
        }

        public void Clear(int index)
        {
            _parameters[index] = null;
        }

        public IParametersContainer Clone(ParameterCollection other)
        {
            Parameter[] parameters = new Parameter[_parameters.Length];
            for (int i = 0; i < _parameters.Length; i++)
            {
                Parameter parameter = _parameters[i];
                // Empty slots stay null in the copy, so each cloned parameter keeps its original
                // index.
                if (parameter != null)
                    parameters[i] = parameter.Clone(other);
            }
            return new ArrayParametersContainer(parameters);
        }

        public bool TryEnlarge(int size, out IParametersContainer container)
        {
            // Equal or smaller sizes are refused with a null container, so shrinking never happens
            // here.
            if (size <= _parameters.Length)
            {
                container = null;
                return false;
            }

            Parameter[] parameters = new Parameter[size];
            // References are copied as they are: the enlarged container shares Parameter instances
            // with this one, and slots past the old length start as null.
            _parameters.CopyTo(parameters, 0);

            container = new ArrayParametersContainer(parameters);
            return true;
        }

        private readonly Parameter[] _parameters;
    }
}
