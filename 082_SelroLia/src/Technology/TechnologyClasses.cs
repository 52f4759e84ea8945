/*
 * Holds one fixed Guid per class name as a public static readonly field, each parsed from its
 * hyphenated text once, when the type is first touched. The fields share no other state, no code
 * here reads them, and their alphabetical order carries no meaning.
 */
using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Class identifiers of the process model before 2012 (processes, operations, steps and their lists),
    /// beside Technology2012Classes. Its callers give only the members' names: each value is this build's own,
    /// the version 5 UUID (URL namespace) of the member's full name.
    /// </summary>
    public static class TechnologyClasses
    {
        /// <summary>
        /// These are readonly fields, not constants, because Guid has no constant form: none can
        /// appear as a switch case label or an attribute argument, so a caller tests a value
        /// against them with == or Equals.
        /// </summary>
        public static readonly Guid FolderType = new Guid("574eff77-4d5e-5661-b7fc-4de8c7e558b4");
        public static readonly Guid GroupTechnologyProcess = new Guid("26847eba-2d3f-5314-8037-745e40d21530");
        public static readonly Guid OperationBaseType = new Guid("266f3f71-259e-51b5-9f61-87960aa67cd1");
        public static readonly Guid OperationControlType = new Guid("fac8075d-6807-5a96-ad46-942c04ab2e9d");
        public static readonly Guid OperationGalvanicType = new Guid("962eb730-68e7-563d-a13f-0bda8d1615e4");
        public static readonly Guid OperationTermoType = new Guid("217f0dd8-7f86-584e-8649-a69e22eb0927");
        public static readonly Guid SingularTechnologyProcess = new Guid("b9fd8dd1-2ef1-56d7-8b55-0fea2c76c096");
        /// <summary>
        /// The four variable-data names start with Technological, not Technology as the process,
        /// operation and step members do; a name must be used exactly as it stands.
        /// </summary>
        public static readonly Guid TechnologicalOperationVariableDataType = new Guid("c2c6f814-0fe1-5d5f-9161-36b13836c22d");
        public static readonly Guid TechnologicalProcessVariableDataDiscreteType = new Guid("2435e0c7-46cf-542d-89c2-d4bc8f3d92b6");
        public static readonly Guid TechnologicalProcessVariableDataType = new Guid("8595026e-bbef-561f-9ba9-40752219dd6a");
        public static readonly Guid TechnologicalStepVariableDataType = new Guid("b353f626-efc6-5dfe-9d20-afebe0d058b9");
        /// <summary>
        /// Operation, process and step each have an AdditionalParameter, Equipment, Instruction and
        /// Material member; DSE belongs to operation and step, Surface and SurfaceParameters to
        /// process and step, Worker to operation alone, Condition, Cover and Macros to process
        /// alone, and Parameters and ProcessingMode to step alone.
        /// </summary>
        public static readonly Guid TechnologyOperationAdditionalParameterType = new Guid("c03f2470-4d45-55e3-a668-721d8f947966");
        public static readonly Guid TechnologyOperationDSEType = new Guid("e8f2083a-1801-5e71-9403-c83f848682eb");
        public static readonly Guid TechnologyOperationEquipmentType = new Guid("5ce544aa-96c4-56f1-b299-f156bb1a71fb");
        public static readonly Guid TechnologyOperationInstructionType = new Guid("989322ac-037f-5fb5-b42d-927e8fd87d2f");
        public static readonly Guid TechnologyOperationMaterialType = new Guid("c0051c9a-fce7-5a83-b45e-1e30b0f5ce08");
        public static readonly Guid TechnologyOperationWorkerType = new Guid("0ecfe085-d340-5ec2-9b11-4f3e9d50c071");
        public static readonly Guid TechnologyProcessAdditionalParameterType = new Guid("a8ef2626-27e9-565e-8735-537fec04871a");
        public static readonly Guid TechnologyProcessConditionType = new Guid("4b4e6043-db61-514f-be2d-f0e867d6cb72");
        public static readonly Guid TechnologyProcessCoverType = new Guid("cc24a8fb-f811-501c-a9b4-27ca9f36a27c");
        public static readonly Guid TechnologyProcessEquipmentType = new Guid("3899c4ea-f7ee-5506-b712-a8dcf9dc52be");
        public static readonly Guid TechnologyProcessInstructionType = new Guid("c28e29ac-ff51-5660-a22d-22202523ecfc");
        public static readonly Guid TechnologyProcessMacrosType = new Guid("721c01f2-f4ff-5e07-b8c2-27b2508caba6");
        public static readonly Guid TechnologyProcessMaterialType = new Guid("d5b3af16-c6ed-5ec7-9e1a-ac6f5fccf3b1");
        public static readonly Guid TechnologyProcessSurfaceParametersType = new Guid("d6486641-2ff6-50cc-8ba2-0abbbd7d81b2");
        public static readonly Guid TechnologyProcessSurfaceType = new Guid("7195705f-7442-5656-b3c3-447d1f4a62f3");
        /// <summary>
        /// Every value in the class differs from the others, so a Guid matches at most one name
        /// here; a new value must stay distinct for that to hold.
        /// </summary>
        public static readonly Guid TechnologyProcessType = new Guid("1ce659db-aafa-58b1-a674-1dab0483fd78");
        public static readonly Guid TechnologyStepAdditionalParameterType = new Guid("fedd2cb0-b3d8-5418-b50b-c0bce6748fd7");
        public static readonly Guid TechnologyStepDSEType = new Guid("10047fe0-b0ea-5f08-b63d-84ed78a330ee");
        public static readonly Guid TechnologyStepEquipmentType = new Guid("a930f108-d616-5c7d-a035-c0d23235a7af");
        public static readonly Guid TechnologyStepInstructionType = new Guid("34e9212c-6047-5929-8fce-b29acdb3e8fe");
        public static readonly Guid TechnologyStepMaterialType = new Guid("c10e901e-f9e2-52bd-9cb6-044aefa5d804");
        public static readonly Guid TechnologyStepParametersType = new Guid("6090434d-9372-5be3-a980-f3f37825baff");
        public static readonly Guid TechnologyStepProcessingModeType = new Guid("de356fe3-2d0b-5916-98f8-cee2dc111f22");
        public static readonly Guid TechnologyStepSurfaceParametersType = new Guid("b9cc7b2e-7dfe-5f37-a173-a17628858196");
        public static readonly Guid TechnologyStepSurfaceType = new Guid("c8f554d1-45fa-558a-afe6-334d4fb6f765");
        public static readonly Guid TechnologyStepType = new Guid("2c1e311d-236a-58c6-a09d-dbd481b1f9fc");
        public static readonly Guid TypicalOperationType = new Guid("5363ec9f-0b7e-52fd-81ca-d9887ee66abb");
        public static readonly Guid TypicalStepType = new Guid("4581c2a9-3402-5d9a-805b-e70da7216cb2");
        /// <summary>
        /// A member added here needs a string the Guid(string) constructor accepts; one that is not
        /// accepted throws FormatException while the type initializes, which reaches callers as a
        /// TypeInitializationException on the first use of any member, not only the bad one.
        /// </summary>
        public static readonly Guid TypicalTechnologyProcess = new Guid("7de52048-080f-55aa-8524-abe82f8f41df");
    }
}
