/*
 * Class tree of the processing modes reference, holding the key of the ProcessingMode class.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes
{
    public class ProcessingModeTypes : SpecialClassTree<ProcessingModeType>
    {
        public static class Types
        {
            public static readonly Guid ProcessingMode = new Guid("ba73c2d8-243f-4f46-b3a5-633790c963ea");
        }

        internal ProcessingModeTypes(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// classGuid is not used, so every class here is a ProcessingModeType. Which of them may
        /// hold records is decided by IsProcessingMode.
        /// </summary>
        protected override ProcessingModeType CreateClassObject(Guid classGuid)
        {
            return new ProcessingModeType(this);
        }
    }
}
