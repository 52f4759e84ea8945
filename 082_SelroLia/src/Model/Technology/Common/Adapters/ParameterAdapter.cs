/*
 * Wraps a Parameter behind IParameter. The constructor rejects null, and the integer and string
 * reads are forwarded unchanged to the underlying parameter.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class ParameterAdapter : IParameter
    {
        readonly Parameter _parameter;

        public ParameterAdapter(Parameter parameter)
        {
            _parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
        }

        public int GetInt32()
        {
            return _parameter.GetInt32();
        }

        public string GetString()
        {
            return _parameter.GetString();
        }
    }
}
