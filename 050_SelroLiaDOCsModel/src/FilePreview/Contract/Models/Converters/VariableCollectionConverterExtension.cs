/*
 * Converts variables in both directions between the CAD variable collection and the serializable
 * VariableData list. Each direction picks out string and double variables by type, copies the
 * shared fields and places all string variables before all double ones, so a round trip may
 * reorder the list. Other kinds of variable are left out.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class VariableCollectionConverterExtension
    {
        /// <summary>
        /// Unit and Hidden are not copied in this direction, so outputs have a null Unit and Hidden
        /// false, which the serializer then omits.
        /// </summary>
        public static List<VariableData> ConvertToVariableData(this VariableCollection variableCollection)
        {
            var stringVariables = variableCollection.OfType<StringVariable>().Select(s => (VariableData)new StringVariableData()
            {
                Value = s.Value,
                Description = s.Description,
                Expression = s.Expression,
                IsExternal = s.IsExternal,
                Name = s.Name,
                GroupName = s.GroupName,
            });

            var doubleVariables = variableCollection.OfType<DoubleVariable>().Select(s => (VariableData)new DoubleVariableData()
            {
                Value = s.Value,
                Description = s.Description,
                Expression = s.Expression,
                IsExternal = s.IsExternal,
                Name = s.Name,
                GroupName = s.GroupName,
            });

            var collection = new List<VariableData>();

            collection.AddRange(stringVariables);
            collection.AddRange(doubleVariables);

            return collection;
        }

        /// <summary>
        /// Copies Unit through CreateUnit, while Hidden stays unset. Example: a DoubleVariableData
        /// followed by a StringVariableData comes back as the string variable first, then the
        /// double one.
        /// </summary>
        public static VariableCollection ConvertToVariableCollection(this List<VariableData> variablesData)
        {
            var stringVariables = variablesData.OfType<StringVariableData>().Select(s => (Variable)new StringVariable()
            {
                Value = s.Value,
                Description = s.Description,
                Expression = s.Expression,
                IsExternal = s.IsExternal,
                Name = s.Name,
                GroupName = s.GroupName,
                Unit = CreateUnit(s),
            });

            var doubleVariables = variablesData.OfType<DoubleVariableData>().Select(s => (Variable)new DoubleVariable()
            {
                Value = s.Value,
                Description = s.Description,
                Expression = s.Expression,
                IsExternal = s.IsExternal,
                Name = s.Name,
                GroupName = s.GroupName,
                Unit = CreateUnit(s),
            });

            var collection = new List<Variable>();

            collection.AddRange(stringVariables);
            collection.AddRange(doubleVariables);

            return new VariableCollection(collection);
        }

        /// <summary>
        /// Builds a fresh Unit from the three names, so the result shares no object with the data;
        /// a missing Unit gives null rather than an empty unit.
        /// </summary>
        public static Unit CreateUnit(VariableData variableData)
        {
            if (variableData.Unit != null)
            {
                return new Unit()
                {
                    ShortName = variableData.Unit.ShortName,
                    FullName = variableData.Unit.FullName,
                    TypeName = variableData.Unit.TypeName,
                };
            }
            else
            {
                return null;
            }
        }
    }
}
