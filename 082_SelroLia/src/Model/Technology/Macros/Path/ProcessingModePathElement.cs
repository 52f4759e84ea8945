/*
 * Represents one step of a structure path that picks a processing mode by name from its parent
 * technological step. An element is built either from a processing mode provider, keeping only its
 * name, or by Parse from split text. Serialize writes the key, a space and the name. GetValue
 * resolves the name against the parent value held in the path context. IsEqual compares elements
 * by that name alone.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.Path
{
    public sealed class ProcessingModePathElement : PathElement
    {
        private const string _key = "ProcessingMode:";

        /// <summary>
        /// Pairs the key with Parse so that StructurePathTypes.Register can hand both to
        /// StructurePath in one value.
        /// </summary>
        public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

        public ProcessingModePathElement(IProcessingModeParametersProvider processingMode)
        {
            if (processingMode == null)
                throw new ArgumentNullException(nameof(processingMode));

            ProcessingModeName = processingMode.Name;
        }

        /// <summary>
        /// Used only by Parse, which has a name but no provider object.
        /// </summary>
        private ProcessingModePathElement(string name)
        {
            ProcessingModeName = name;
        }

        public string ProcessingModeName { get; }

        public override DefaultSupportedType DefaultType
        {
            get { return DefaultSupportedType.Object; }
        }

        public override Type Type
        {
            get { return TechnologicalAccessorTypes.DefaultProcessingModeType; }
        }

        protected override string Serialize()
        {
            return _key + " " + ProcessingModeName;
        }

        protected override string GetDisplayName()
        {
            return string.Format("{0}: {1}", "Режим", ProcessingModeName);
        }

        /// <summary>
        /// parts[1] is taken as the name and parts[0] is not checked here; a single part or an
        /// empty name gives null, while parts {"ProcessingMode:", "Finish"} give an element named
        /// "Finish".
        /// </summary>
        private static PathElement Parse(string[] parts)
        {
            if (parts.Length < 2 || string.IsNullOrEmpty(parts[1]))
                return null;

            return new ProcessingModePathElement(parts[1]);
        }

        /// <summary>
        /// Returns ObjectValue.Null when the parent is not an object, when its object is not a
        /// step, or when no mode of the step has exactly this name.
        /// </summary>
        public override ObjectValue GetValue(StructurePathContext context)
        {
            if (context.ParentValue.IsObject)
            {
                var step = ((ReferenceObjectValue)context.ParentValue).Object as ITechnologicalStepParametersProvider;
                if (step == null)
                    return ObjectValue.Null;

                // The name comparison is ordinal and case-sensitive, and with duplicate names the
                // first mode in ProcessingModes wins.
                IProcessingModeParametersProvider processingMode = step.ProcessingModes
                    .FirstOrDefault(pm => pm.Name == ProcessingModeName);

                if (processingMode != null)
                    return new ReferenceObjectValue((ReferenceObject)processingMode, (ComplexHierarchyLink)null);

                return ObjectValue.Null;
            }

            return ObjectValue.Null;
        }

        public override bool IsEqual(PathElement pathElement)
        {
            var other = pathElement as ProcessingModePathElement;
            return other != null && ProcessingModeName == other.ProcessingModeName;
        }
    }
}
