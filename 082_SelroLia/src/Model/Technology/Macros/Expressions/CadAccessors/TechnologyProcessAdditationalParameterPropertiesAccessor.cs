/*
 * Exposes the value of a technological process additional parameter. ParValue is returned as a
 * double when it parses under the current culture, and as the raw string otherwise.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public class TechnologyProcessAdditationalParameterPropertiesAccessor : ParameterAccessor
    {
        internal TechnologyProcessAdditationalParameterPropertiesAccessor(ObjectAccessor parameter) : base(
            parameter)
        {
        }

        public DynamicType Значение
        {
            get
            {
                // A missing object, or an object of another type, gives an empty string.
                if (Object == null || !(Object is TechnologicalProcessAdditionalParameter))
                {
                    return String.Empty;
                }

                Double doubleValue;
                // For example, "12" returns 12.0, while "H7" fails to parse and comes back as the
                // string.
                if (Double.TryParse(((TechnologicalProcessAdditionalParameter) Object).ParValue, out doubleValue))
                {
                    return doubleValue;
                }

                return (String) ((TechnologicalProcessAdditionalParameter) Object).ParValue;
            }
        }
    }
}
