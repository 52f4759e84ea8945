/*
 * Looks up a parameter of the wrapped owner by exact name and returns its value: as a double when
 * the text parses as one, otherwise as a string.
 */
using System;
using System.Linq;
using System.Resources;

using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public class OwnerParameterAccessor : MarshalByRefObject
    {
        private readonly IParametersOwnerParametersProvider _parametersOwner;

        public OwnerParameterAccessor(IParametersOwnerParametersProvider parametersOwner)
        {
            _parametersOwner = parametersOwner ?? throw new ArgumentNullException("parametersOwner");
        }

        public object this[string name]
        {
            get
            {
                string value = string.Empty;

                // A blank name returns an empty string without searching.
                if (String.IsNullOrWhiteSpace(name))
                {
                    return value;
                }
                
                var parameter = _parametersOwner.Parameters.FirstOrDefault(p => p.Name == name);

                // A parameter that is missing, or is being recalculated, leaves the value empty.
                if (parameter != null && parameter.Recalculating == false)
                {
                    value = parameter.Value;
                }

                // Parsing uses the current culture, so "3" returns 3.0 and "M10" returns "M10". An
                // empty value fails to parse and comes back as "".
                if(Double.TryParse(value, out double doubleValue))
                {
                    return doubleValue;
                }

                return value;
            }
        }

        /// <summary>
        /// A null lease keeps this remoting object alive with no expiry.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
