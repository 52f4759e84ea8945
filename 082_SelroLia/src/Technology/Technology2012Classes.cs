/*
 * Holds fixed Guid keys that the technology class trees and wrappers pass to Find and IsInherit to
 * look up classes and to test them. The fields are static readonly and are set once during type
 * initialization, and Guid is a value type, so callers cannot alter them. Blank lines split them
 * into groups. Changing any value changes which class is reached by every lookup and flag that
 * uses it.
 */
using System;

namespace SelroLia.Technology
{
    public static class Technology2012Classes
    {
        /// <summary>
        /// This key is different from TechnologicalElementType below, and TechnologicalProcessType
        /// has a separate flag for each, so the two flags can give different answers for one class.
        /// </summary>
        public static readonly Guid TechnologyElementType = new Guid("9fa447c8-3dc3-41af-809a-7bf8eac8e963");

        public static readonly Guid BasicTechnologicalProcessType = new Guid("cb230668-2a6a-4e10-988b-c6936fd06b06");
        public static readonly Guid StructuredTechnologicalProcessType = new Guid("3e93d599-c214-48c8-854f-efe4b475c4d8");
        public static readonly Guid CommonTechnologicalProcessType = new Guid("3c7f1c58-b188-4227-8172-8c802268313e");
        public static readonly Guid GroupTechnologicalProcessType = new Guid("638cd3e1-3bd7-4467-b3ed-a722a01f4332");
        public static readonly Guid TypicalProcess = new Guid("d488c9a1-b591-462d-a7c8-0a0847ebd4ee");
        public static readonly Guid TypicalGroupTechProcess = new Guid("1d5efbd8-61b9-4dd7-a88a-49424a6b8dcf");
        public static readonly Guid TechnologyOperationGroupType = new Guid("287fcff0-ca7a-46e7-8b28-1714bd5d6fb2");

        /// <summary>
        /// IsStructuredTechnologyOperation and the StructuredTechnologicalOperation lookup in the
        /// process tree both use this key.
        /// </summary>
        public static readonly Guid TechnologyOperationType = new Guid("f53c9d73-18bb-4c59-a260-61fea65f6ed9");
        public static readonly Guid AssemblyTechnologicalOperationType = new Guid("33193725-3330-4f13-9bba-958ce7b945ea");
        public static readonly Guid TypicalOperation = new Guid("4582d8d1-b4cf-4694-9f32-a88c86a24d43");
        public static readonly Guid TypicalAssemblyOperation = new Guid("14a286b8-a6aa-46b8-9695-bbb7993e1f7d");
        public static readonly Guid GroupOperationType = new Guid("13554026-b75a-4d5d-8036-6828ddd7fb1e");
        public static readonly Guid TypicalGroupOperation = new Guid("d90d708d-9c9e-4a4f-b677-d8faa4d6acf0");

        public static readonly Guid TechnologyStepType = new Guid("fb343e29-b996-4349-a671-c02e6e70d222");
        public static readonly Guid TypicalStep = new Guid("5be7534b-e65d-451a-9ff3-2bc5d6506bcc");
        public static readonly Guid GroupStepType = new Guid("688bb45e-482f-4115-998d-2512e74b3ff6");
        public static readonly Guid TypicalGroupTechnologicalStep = new Guid("f69c95e6-c40a-474a-a382-73f2baa27dd0");
        public static readonly Guid TechnologicalRoute = new Guid("62a1b489-173d-4fd1-a81b-7bf89ab9e16f");
        public static readonly Guid PieceSelection = new Guid("94bc224a-9a5a-4f9b-aa33-1025611aeb90");

        public static readonly Guid ProcessMaterialType = new Guid("8423e1c1-45de-4784-805e-064684396110");
        public static readonly Guid TechnologicalElementType = new Guid("c1e5aeef-3b99-4aed-a42f-11a54e09d385");
        public static readonly Guid ConstructiveTechnologicalElementType = new Guid("b5ce1af3-021a-4b3b-9afe-28a1209e8711");
        public static readonly Guid GroupDSEType = new Guid("10bc2d7c-cf76-4afb-bcf7-3402b74fcd90");
        public static readonly Guid AvailableParameterType = new Guid("5ba0d202-288c-44b0-89bd-2c2360c552f6");

        /// <summary>
        /// All three keys are looked up through TechnologyProcessEquipmentTypeTree, so the
        /// operation and step keys also resolve to process equipment wrappers.
        /// </summary>
        public static readonly Guid StructuredTechnologyProcessEquipmentType = new Guid("3a685103-515e-40ba-b440-42c00224cb06");
        public static readonly Guid StructuredTechnologyOperationEquipmentType = new Guid("ca805d12-ed4f-4ad8-945d-35f1a29b6c80");
        public static readonly Guid StructuredTechnologyStepEquipmentType = new Guid("fb12ea0f-61c5-4b10-b142-9cceb3fc6c0d");

        /// <summary>
        /// This key is different from TechnologicalRoute above. IsTechRoute checks this one and
        /// IsTechnologicalRoute checks the other.
        /// </summary>
        public static readonly Guid TechRouteType = new Guid("c02f6d42-1a50-48b2-ab35-fef5a165cde3");
    }
}
