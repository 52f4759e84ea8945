/*
 * Looks up a one-to-one parameter of a class by GUID when the text parses as one, and otherwise by
 * name.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    /// <summary>
    /// Помощник параметров.
    /// </summary>
    public static class ParameterHelper
    {
        /// <summary>
        /// Найти параметр.
        /// </summary>
        /// <param name="classObject">Класс объекта.</param>
        /// <param name="parameterName">Наименование параметра.</param>
        /// <returns>Информация о параметре.</returns>
        public static ParameterInfo FindParameter(ClassObject classObject, string parameterName)
        {
            var parameters = classObject.OneToOneParameters;
            
            if (Guid.TryParse(parameterName, out Guid parameterGuid))
            {
                // The cast exposes the lookup by Guid; it throws InvalidCastException if the
                // collection is of another type.
                return ((GuidDomainObjectCollection<ParameterInfo>)parameters).Find(parameterGuid);
            }

            // Text that is not a GUID is treated as a parameter name.
            return parameters.FindByName(parameterName);
        }
    }
}
