using System;

namespace SelroLia.Technology
{
    /// <summary>
    /// Identifiers of the technology references the model finds in the catalog. Its callers give
    /// only the members' names: each value is this build's own, the version 5 UUID (URL namespace) of the member's full name.
    /// </summary>
    public static class TechnologyReferences
    {
        public static readonly Guid DSEParameterTemplates = new Guid("bfd48c8a-6241-50cd-b674-edfd717175ec");
        public static readonly Guid ProcessingModesParameters = new Guid("639f3c53-77d7-5a10-b231-4cb3e0775576");
        public static readonly Guid Professions = new Guid("02cb4a11-81cd-5df6-880e-09814a51144c");
        public static readonly Guid TechnologicalElements = new Guid("642ddb8c-bee3-50e6-a104-6d112eb67d1b");
        public static readonly Guid TechnologicalEquipment = new Guid("6027c4bf-335f-53da-8805-32eac372e086");
        public static readonly Guid TechnologicalOperationTypes = new Guid("e1887696-0760-5744-bae8-ca63ebfc7573");
        public static readonly Guid TechnologicalProcess = new Guid("04314b58-8a75-58e7-b225-1c3ebc80f89e");
    }
}
