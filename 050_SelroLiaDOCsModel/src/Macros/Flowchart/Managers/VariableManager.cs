using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using Variable = SelroLia.DOCs.Model.Configuration.Variables.Variable;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
    /// <summary>
    /// Fills values for search-filter variables from the running activity's data context, matched
    /// by name and compatible type.
    /// </summary>
    public static class VariableManager
    {
        /// <summary>
        /// ”станавливает переменным в параметрах фильтра значени€ из контекста макро-сервиса. 
        /// </summary>
        /// <param name="filter">‘ильтр.</param>
        /// <param name="context">ќбъект, который отображает возможность выполнени€ активности над тем же экземпл€ром метода выполнени€ и тем же экземпл€ром переменной, что и родительска€ активность.</param>
        public static void SetFilterVariables(Filter filter, ActivityContext context)
        {
            List<VariableDescription> availableVariables = GetAvailableVariables(context);

            foreach (Variable variable in filter.Variables)
            {
                // A filter variable is filled only when a data-context property with the same name
                // and a compatible type exists; others keep their current value.
                if (availableVariables.FirstOrDefault(v => v.Name == variable.Name && IsEqualTypes(variable.Type, v.Type)) != null)
                {
                    // Reads by name again from the context instead of reusing the descriptor found
                    // above.
                    variable.Value = context.GetVariableValue(variable.Name);
                }
            }
        }

        /// <summary>
        /// ¬озвращает значение, определ€ющее допустимость типа переменной.
        /// </summary>
        /// <param name="variableType">тип переменной</param>
        /// <returns>"истина" - если тип переменной поддерживает использование в фильтре; "ложь" - если тип переменной не поддерживает использование в фильтре.</returns>
        public static bool IsSupportVariableType(Type variableType )
        {
            if ( variableType is null )
            {
                throw new ArgumentNullException("variableType");
            }

            // For arrays only the element type is checked, so int[] is supported exactly when int
            // is.
            var tp = variableType.IsArray ? variableType.GetElementType() : variableType;

            // Any ObjectAccessor subclass is accepted alongside the fixed SupportedTypes list.
            return Variable.SupportedTypes.Contains( tp ) || tp.IsSubclassOf( typeof( ObjectAccessor ) );
        }

        /// <summary>
        /// ¬озвращает значение, определ€ющее, равны ли два указанных типа и €вл€етс€ ли тип переменной "массивом" экземпл€ров класса SelroLia.DOCs.Model.References.ReferenceObject.
        /// </summary>
        /// <param name="filterType">тип, определ€ющий количество параметров, установленных в фильтре.</param>
        /// <param name="variableType">тип переменной.</param>
        /// <returns>"истина" - если указанные переменные равны и тип переменной €вл€етс€ правилоподобным; "ложь" - если указанные переменные не равны и тип переменной не €вл€етс€ правилоподобным.</returns>
        public static bool IsEqualTypes( Type filterType, Type variableType )
        {
            if (filterType is null)
            {
                return variableType is null;
            }

            if (variableType is null)
            {
                return false;
            }

            // A scalar never matches an array, even when the element types agree.
            if (filterType.IsArray != variableType.IsArray)
            {
                return false;
            }

            Type filterElementType = filterType.IsArray ? filterType.GetElementType() : filterType;
            Type variableElementType = variableType.IsArray ? variableType.GetElementType() : variableType;

            if ( Variable.SupportedTypes.Contains( filterElementType ) )
            {
                return filterElementType == variableElementType;
            }
            else if ( filterElementType == typeof( ReferenceObject ) )
            {
                // A filter typed as ReferenceObject accepts variables of any ObjectAccessor
                // subclass, but not ObjectAccessor itself.
                return variableElementType.IsSubclassOf( typeof( ObjectAccessor ) );
            }
            else
            {
                return false;
            }
		}

        /// <summary>
        /// ¬озвращает список переменных с используемыми типами.
        /// </summary>
        /// <param name="context">ќбъект, который отображает возможность выполнени€ активности над тем же экземпл€ром метода выполнени€ и тем же экземпл€ром переменной, что и родительска€ активность.</param>
        /// <returns>список переменных с используемыми типами (экземпл€р класса SelroLia.DOCs.Model.Macros.Flowchart.Classes.VariableDescription).</returns>
        public static List<VariableDescription> GetAvailableVariables(ActivityContext context)
        {
            List <VariableDescription> availableVariables = new List<VariableDescription>();
            // Every property visible from this activity's data context is examined; unsupported
            // types are skipped, and an array property is listed with its array type.
            foreach (PropertyDescriptor property in context.DataContext.GetProperties())
            {
                if (IsSupportVariableType(property.PropertyType))
                {
                    availableVariables.Add(new VariableDescription(property.Name, property.PropertyType));
                }
            }
            return availableVariables;
        }
    }
}
