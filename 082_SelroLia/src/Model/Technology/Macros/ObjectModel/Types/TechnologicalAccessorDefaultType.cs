/*
 * Defines an accessor default type that carries a technological type tag alongside the base
 * accessor description, plus a static table of the type classes looked up for each technological
 * tag. Both constructors pass all descriptive data to AccessorDefaultType, derive the base
 * supported type from typeClass through AccessorManager, and then store the tag. The static class
 * fills its fields by asking TechnologyAccessorManager for the type class of each tag.
 */
using System;
using SelroLia.DOCs.Model.Classifiers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.ObjectModel.Types
{
    public class TechnologicalAccessorDefaultType : AccessorDefaultType
    {
        /// <summary>
        /// Overload that also passes subClass to the base. The base supported type is looked up
        /// from typeClass rather than supplied by the caller, so callers choose only the
        /// technological tag. The last base argument is -1 cast to DefaultSupportedType.
        /// </summary>
        public TechnologicalAccessorDefaultType(string name, Type typeClass, Func<object, object> castObjectFunc, Type subClass, Type realClass, 
            TechnologicalDefaultSupportedType defaultType, string iconName = null, Guid? reference = null, Guid[] classes = null, 
            Func<MacroContext, ReferenceObject, ObjectAccessor> castFunc = null) 
            : base(name, typeClass, castObjectFunc, subClass, realClass, AccessorManager.GetDefaultSupportedType(typeClass), 
                  iconName, reference, classes, castFunc, (DefaultSupportedType)(-1))
        {
            TechnologicalDefaultType = defaultType;
        }

        /// <summary>
        /// Same as the other constructor but without subClass, so it calls the shorter base
        /// constructor; the optional arguments default to null.
        /// </summary>
        public TechnologicalAccessorDefaultType(string name, Type typeClass, Func<object, object> castObjectFunc, Type realClass, 
            TechnologicalDefaultSupportedType defaultType, string iconName = null, Guid? reference = null, Guid[] classes = null, 
            Func<MacroContext, ReferenceObject, ObjectAccessor> castFunc = null) 
            : base(name, typeClass, castObjectFunc, realClass, AccessorManager.GetDefaultSupportedType(typeClass), 
                  iconName, reference, classes, castFunc, (DefaultSupportedType)(-1))
        {
            TechnologicalDefaultType = defaultType;
        }

        /// <summary>
        /// The private setter means only the constructors assign it, so the tag is fixed once the
        /// object is built.
        /// </summary>
        public TechnologicalDefaultSupportedType TechnologicalDefaultType { get; private set; }
    }

    /// <summary>
    /// Static field initializers run in textual order the first time the class is used, so each
    /// lookup runs once and its result is shared; an exception from a lookup surfaces as a type
    /// initialization error.
    /// </summary>
    public static class TechnologicalAccessorTypes
    {
        public static Type DefaultTechnologicalProcessType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalProcess);
        public static Type DefaultTechnologicalOperationType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalOperation);
        public static Type DefaultTechnologicalStepType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalStep);
        public static Type DefaultTechnologicalInputDialogType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalInputDialog);
        public static Type DefaultTechnologicalMaterialType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalMaterial);
        public static Type DefaultTechnologicalEquipmentType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalEquipment);
        public static Type DefaultTechnologicalInstructionType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalInstruction);
        public static Type DefaultTechnologicalWorkerType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalWorker);
        public static Type DefaultTechnologicalParameterType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.TechnologicalParameter);
        /// <summary>
        /// Each field matches one TechnologicalDefaultSupportedType member passed to
        /// GetDefaultTypeClass.
        /// </summary>
        public static Type DefaultProcessingModeType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.ProcessingMode);
        public static Type DefaultPieceSelectionType = TechnologyAccessorManager.GetDefaultTypeClass(TechnologicalDefaultSupportedType.PieceSelection);
    }
}
