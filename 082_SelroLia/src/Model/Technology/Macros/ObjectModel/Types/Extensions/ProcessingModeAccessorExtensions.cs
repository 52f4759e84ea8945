/*
 * Reads and writes the unit of a processing mode by converting the accessor to ReferenceObject and
 * then to ProcessingModeObject. Reads wrap the stored Unit in an accessor made by the context, and
 * writes branch on whether the value is an accessor, a string or anything else.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes;

namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
    internal static class ProcessingModeAccessorExtensions
    {
        public static ObjectAccessor GetUnit( this ProcessingModeAccessor technologicalObject)
        {
            var referenceObject = (ProcessingModeObject)(ReferenceObject)technologicalObject;
            // The Unit is wrapped through the accessor's Context, so the macro receives an
            // accessor rather than the raw reference object.
            return technologicalObject.Context.CreateObject(referenceObject.Unit);
        }
        /// <summary>
        /// A string is written to ParametersProvider.Unit and leaves referenceObject.Unit
        /// untouched. An accessor whose object is not a Unit sets Unit to null through the as-cast,
        /// and so do null and any other value.
        /// </summary>
        public static void SetUnit( this ProcessingModeAccessor technologicalObject, object value)
        {
            var referenceObject = (ProcessingModeObject)(ReferenceObject)technologicalObject;
            if (value is ObjectAccessor)
            {
                var obj = (ObjectAccessor)value;
                referenceObject.Unit = (ReferenceObject)obj as Unit;
            }
            else if (value is string)
            {
                var view = (string)value;
                technologicalObject.ParametersProvider.Unit = view;
            }
            else
            {
                referenceObject.Unit = null;
            }
        }
    }
}
