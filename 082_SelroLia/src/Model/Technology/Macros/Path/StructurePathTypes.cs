/*
 * Registers the technology path element types with StructurePath and maps a live reference object
 * to the path element that describes it. Register passes each element's PathType, which pairs a
 * key with its parser. GetPathByObject goes the other way, building an element from an object and
 * falling back to a generic ObjectPathElement when no technology interface matches.
 */
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.Path
{
    public static class StructurePathTypes
    {
        internal static void Register()
        {
            StructurePath.RegisterType(TechnologicalOperationPathElement.PathType);
            StructurePath.RegisterType(TechnologicalStepPathElement.PathType);
            StructurePath.RegisterType(TechnologicalParameterPathElement.PathType);
            StructurePath.RegisterType(TechnologicalEquipmentPathElement.PathType);
            StructurePath.RegisterType(TechnologicalMaterialPathElement.PathType);
            StructurePath.RegisterType(ProcessingModePathElement.PathType);
        }

        /// <summary>
        /// The checks run in this order and the first matching interface wins. An object that
        /// implements both the step and the processing mode interfaces therefore becomes a
        /// TechnologicalStepPathElement.
        /// </summary>
        public static PathElement GetPathByObject(ReferenceObject referenceObject)
        {
            if (referenceObject is ITechnologicalOperationParametersProvider operation)
                return new TechnologicalOperationPathElement(operation);

            if (referenceObject is ITechnologicalStepParametersProvider step)
                return new TechnologicalStepPathElement(step);

            if (referenceObject is ITechnologicalParameterParametersProvider parameter)
                return new TechnologicalParameterPathElement(parameter);

            if (referenceObject is ITechnologicalEquipmentParametersProvider equipment)
                return new TechnologicalEquipmentPathElement(equipment);

            if (referenceObject is ITechnologicalMaterialParametersProvider material)
                return new TechnologicalMaterialPathElement(material);

            if (referenceObject is IProcessingModeParametersProvider processingMode)
                return new ProcessingModePathElement(processingMode);

            // Any other object, including one that implements none of these interfaces, gets the
            // generic element.
            return new ObjectPathElement(referenceObject);
        }
    }
}
